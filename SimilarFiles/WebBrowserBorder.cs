using System.Windows.Forms;

namespace SimilarFiles
{
    /// <summary>
    /// A WebBrowser drawn with a fixed single border.
    /// </summary>
    public class WebBrowserBorder : WebBrowser
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x200; // WS_EX_CLIENTEDGE
                return cp;
            }
        }
    }
}
