// Stand-in for the Wacom STU signature pad SDK (COM interop assembly wgssSTU) and for the
// SDK sample form DemoButtons.SignatureForm, as gp.xaml.cs uses them. A pad is a USB device that
// this machine does not have: UsbDevices lists one stand-in pad (the screen of an STU-530,
// 800 x 480), and SignatureForm shows the text it is given and, when it closes, saves a blank
// image of the pad's size as signature_output.jpg, so the payment code runs on. Only the members
// the View calls.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace wgssSTU
{
    /// <summary>One signature pad on the USB bus.</summary>
    public interface IUsbDevice
    {
    }

    /// <summary>The stand-in pad: the screen of an STU-530.</summary>
    internal class TavolettaSostitutiva : IUsbDevice
    {
        internal const int Larghezza = 800;
        internal const int Altezza = 480;
    }

    /// <summary>The signature pads attached to this machine: here the one stand-in pad.</summary>
    public class UsbDevices
    {
        private readonly List<IUsbDevice> dispositivi = new List<IUsbDevice>();

        public UsbDevices()
        {
            dispositivi.Add(new TavolettaSostitutiva());
        }

        public int Count { get { return dispositivi.Count; } }
        public IUsbDevice this[int indice] { get { return dispositivi[indice]; } }
    }
}

namespace DemoButtons
{
    /// <summary>
    /// The SDK sample's signature dialog: shows the text on the pad, lets the signer sign and saves
    /// the signature as signature_output.jpg in the working folder. Here the pad's screen is the
    /// window, and the signature saved when it closes is a blank image of the pad's size.
    /// </summary>
    public class SignatureForm : Form
    {
        public SignatureForm(wgssSTU.IUsbDevice usbDevice, bool encrypted, string testo)
        {
            Text = "Firma";
            ClientSize = new Size(wgssSTU.TavolettaSostitutiva.Larghezza, wgssSTU.TavolettaSostitutiva.Altezza);
            BackColor = Color.White;
            Label etichetta = new Label();
            etichetta.Text = testo;
            etichetta.Dock = DockStyle.Top;
            etichetta.Height = 60;
            Controls.Add(etichetta);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            using (Bitmap firma = new Bitmap(wgssSTU.TavolettaSostitutiva.Larghezza, wgssSTU.TavolettaSostitutiva.Altezza))
            {
                using (Graphics grafica = Graphics.FromImage(firma))
                {
                    grafica.Clear(Color.White);
                }
                firma.Save("signature_output.jpg", ImageFormat.Jpeg);
            }
            base.OnFormClosed(e);
        }
    }
}
