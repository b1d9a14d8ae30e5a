/*
 * Holds one process-wide ResourceDictionary that is created when the type is initialized and read
 * through a static property; the private constructor prevents instances, so Instance is the only
 * way in.
 */
using System.Windows;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /*==========================================================================================*/
    internal sealed class DynamicResourceDictionary
    {
        #region Constructors (1)

        private DynamicResourceDictionary()
        {
        }

        #endregion Constructors

        #region Properties (1)

        /*------------------------------------------------------------------------------------------*/
        public static ResourceDictionary Instance
        {
            get
            {
                return instance;
            }
        }

        #endregion Properties

        #region Fields (1)

        /// <summary>
        /// This dictionary is created once by the static initializer, and every caller of Instance
        /// receives this same object.
        /// </summary>
        private static ResourceDictionary instance = new ResourceDictionary();

        #endregion Fields
    }

    /*==========================================================================================*/
}
