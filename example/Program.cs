// The library's example: a form holding the control signs the text given on the command line with
// the certificate of the DN given, verifies the signature and prints the results.
using System;
using System.Windows.Forms;
using AxBeldeBex;

class Example : Form
{
	private AxDalvoNix axDalvoNix1 = new AxDalvoNix();
	private readonly string[] args;

	Example(string[] args)
	{
		this.args = args;
		axDalvoNix1.Name = "axDalvoNix1";
		Controls.Add(axDalvoNix1);
	}

	protected override void OnShown(EventArgs e)
	{
		base.OnShown(e);
		var signature = axDalvoNix1.AttachSign(args[0], args[1]);
		Console.WriteLine("Signature: " + signature + axDalvoNix1.GetErrorMessage());
		Console.WriteLine("Verification: " + axDalvoNix1.VerifyAttachedSign(signature) + " " + axDalvoNix1.GetErrorMessage());
		Console.WriteLine("Data: " + axDalvoNix1.GetData());
		Close();
	}

	[STAThread]
	static void Main(string[] args)
	{
		Application.Run(new Example(args));
	}
}
