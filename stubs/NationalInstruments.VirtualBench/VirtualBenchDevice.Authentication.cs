// Stand-in for the log-in of a connected NI VirtualBench: the device holds a user name and password and
// refuses protected jobs until they are given.
namespace NationalInstruments.VirtualBench
{
    public sealed partial class VirtualBenchDevice
    {
        private string userName;
        private string password;

        /// <summary>Protects the device with credentials (null removes them) and logs out.</summary>
        public void SetCredentials(string user, string newPassword)
        {
            userName = user;
            password = newPassword;
            LoggedIn = false;
        }

        public bool LoggedIn { get; private set; }

        /// <summary>Gets whether protected jobs need a log-in first.</summary>
        public bool RequiresLogIn => password != null && !LoggedIn;

        public bool LogIn(string user, string givenPassword)
        {
            LoggedIn = password == null || (user == userName && givenPassword == password);
            return LoggedIn;
        }
    }
}
