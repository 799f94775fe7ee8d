/*
 * Shows a message and a button that opens a pricing page. The page is chosen by
 * Common.CallingProgram and, for SetTags, by Common.IsSetTags. OK closes the form.
 */
using System;
using System.Windows.Forms;

namespace Global
{
    public partial class BuyLicense : Form
    {
        public BuyLicense(string sMessage)
        {
            InitializeComponent();
            lblStatus.Text = sMessage;
            // Records in shared state that this form has been created.
            Common.bBuyLicenseShown = true;
        }

        private void cmdBuy_Click(object sender, EventArgs e)
        {
            string sURL = "";
			switch (Common.CallingProgram)
			{
				case "FindAlike":
					sURL = "http://www.software-vendor.example/findalike-pricing.html";
					break;
				case "SetTags":
					if (Common.IsSetTags())
						sURL = "http://www.software-vendor.example/settags-pricing.html";
					else
						sURL = "http://www.software-vendor.example/caption-pro-license.html";
					break;
				default:
					break;
			}
			System.Diagnostics.Process.Start(sURL);
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
