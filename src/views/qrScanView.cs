using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing;

namespace Gem2Go.views
{
    /// <summary>
    /// The QR scanner of the settings list (and of ACO_QR_OPEN_NAVIGATION): the camera picture is
    /// the platform's QrScanRender. A scanned app link (gem2go…://…?…category=…) opens its content
    /// in the app; any other link goes the way of a tapped link (a municipality link switches the
    /// municipality, a web address opens outside the app).
    /// </summary>
    public class qrScanView : ViewContainer
    {
        private QrScanRender scanView;

        public qrScanView()
        {
            AbsoluteLayout alScanner = new AbsoluteLayout();

            scanView = new QrScanRender();
            scanView.Formats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE };
            scanView.OnScanResult += ScanView_OnScanResult;
            AbsoluteLayout.SetLayoutBounds(scanView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scanView, AbsoluteLayoutFlags.All);
            alScanner.Children.Add(scanView);

            TextLabel lblHint = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelQrCodeScanner, null);
            lblHint.Text = AppResourceTexts.lblScanQrCode;
            AbsoluteLayout.SetLayoutBounds(lblHint, new Rectangle(0.5, 0.95, -1, -1));
            AbsoluteLayout.SetLayoutFlags(lblHint, AbsoluteLayoutFlags.PositionProportional);
            alScanner.Children.Add(lblHint);

            Content = alScanner;

            OnBarButtons(MainPage.BarButtons.None, false);
        }

        /// <summary>
        /// Returns whether the code was taken; a code that is no link is refused with a note.
        /// </summary>
        private bool ScanView_OnScanResult(object sender, Result res)
        {
            if (res != null && !String.IsNullOrEmpty(res.Text))
            {
                string code = res.Text.Trim();

                if (code.StartsWith("gem2go", StringComparison.OrdinalIgnoreCase) && code.Contains("category="))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OnSwitchContent(this, new LoadContentByUrlEventArgs { Url = code });
                    });
                    return true;
                }

                if (code.StartsWith("gem2go", StringComparison.OrdinalIgnoreCase) || code.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OnSwitchContent(this, new MasterDetailView.ActionLoadEventArgs { TypeOfAction = MasterDetailView.ActionType.Web, ActionValue = code });
                    });
                    return true;
                }
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote, "Der erkannte Code wird leider nicht unterstützt!", App.MessageBoxButtons.Ok, null);
            });
            return false;
        }
    }
}
