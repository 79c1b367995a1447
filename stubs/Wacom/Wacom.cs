// Stand-in for the Wacom STU signature pad SDK (COM interop assembly wgssSTU) and for the
// SDK sample form DemoButtons.SignatureForm, as gp.xaml.cs uses them. A pad is a USB device that
// this machine does not have: UsbDevices lists the pads found, here none, so the payment code
// takes its no-pad path. Only the members the View calls.
using System.Collections.Generic;

namespace wgssSTU
{
    /// <summary>One signature pad on the USB bus.</summary>
    public interface IUsbDevice
    {
        ushort idVendor { get; }
        ushort idProduct { get; }
    }

    /// <summary>The signature pads attached to this machine (none without the Wacom driver).</summary>
    public class UsbDevices
    {
        private readonly List<IUsbDevice> dispositivi = new List<IUsbDevice>();
        public int Count { get { return dispositivi.Count; } }
        public IUsbDevice this[int indice] { get { return dispositivi[indice]; } }
    }
}

namespace DemoButtons
{
    /// <summary>
    /// The SDK sample's signature dialog: shows the text on the pad, lets the signer sign and saves
    /// the signature as signature_output.jpg. Without a pad it only shows the text.
    /// </summary>
    public class SignatureForm : System.Windows.Forms.Form
    {
        public SignatureForm(wgssSTU.IUsbDevice usbDevice, bool encrypted, string testo)
        {
            Text = testo;
        }
    }
}
