// Stand-in for the third-party CommonLogic library; the program imports its namespace but uses none of its types.
namespace CommonLogic
{
    internal static class NamespaceAnchor
    {
    }
}
