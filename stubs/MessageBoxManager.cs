// Stand-in for the outside helper System.Windows.Forms.MessageBoxManager, which relabels message box
// buttons through a Windows hook; here there is no hook to remove.
namespace System.Windows.Forms
{
    public static class MessageBoxManager
    {
        public static void Unregister() { }
    }
}
