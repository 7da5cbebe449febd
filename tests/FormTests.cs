/*
 * Exercises the wrapped control end to end on a shown form, running each test's checks through
 * OnForm. The checks cover the int result (0 on success, nonzero on failure), the "" of a failed
 * string call, and the error state the last call leaves. Several tests round-trip data: they sign
 * or encrypt, then verify or decrypt, and read the content back with GetData, which those calls
 * fill. Signing and envelope checks rely on a certificate with subject DN and a private key being
 * found.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using AxBeldeBex;
using Xunit;

// The control on a shown form, as a program uses it. tests/run imports tests/test.cer and its key.
public class FormTests
{
	/// <summary>
	/// Compared whole with the certificate's Subject string, so the order and spacing of its parts
	/// must match exactly as the certificate gives them.
	/// </summary>
	const string DN = "E=test@security.test, CN=Security Test";

	// Disposing the form at the end destroys the handle, which detaches the sink.
	static void OnForm(Action<AxDalvoNix> job)
	{
		using (var form = new Form())
		{
			var ax = new AxDalvoNix();
			form.Controls.Add(ax);
			// Showing creates the handle, which creates and attaches the control; before that, a
			// call on ax throws, as GuardTests checks.
			form.Show();
			job(ax);
		}
	}

	static string Temp(string text)
	{
		var path = Path.GetTempFileName();
		File.WriteAllText(path, text);
		return path;
	}

	[Fact]
	public void ShownFormCreatesAndAttachesTheControl() => OnForm(ax =>
		Assert.Equal(typeof(BeldeBex.DalvoNix).Assembly.GetName().Version.ToString(), ax.GetVersion()));

	[Fact]
	public void Certificates() => OnForm(ax =>
	{
		Assert.Equal(0, ax.SetCert("SIGN", "", "", "test@security.test", DN, ""));
		Assert.Equal(DN, ax.GetCertInfo("SIGN", 1, ""));
		Assert.StartsWith("Subject Type=CA", ax.GetCertInfo("SIGN", 0, "2.5.29.19"));
		var b64 = ax.GetCertInfo("SIGN", 6, "");
		// Hands the certificate in as Base64, so SetCert adds it as given and the serial passed
		// alongside is not used for a search.
		Assert.Equal(0, ax.SetCert("ENC", "", ax.GetCertInfo("SIGN", 3, ""), "", "", b64));
		Assert.Equal("test@security.test", ax.GetCertInfo("ENC", 7, ""));
		Assert.NotEqual(0, ax.SetCert("SIGN", "CN=Nobody", "", "", "", ""));
		Assert.Equal("", ax.GetCertInfo("ENC", 8, ""));
		// 2 is StoreLocation.LocalMachine, where the test certificate is not expected, so the DN
		// search that follows fails.
		Assert.Equal(0, ax.SetCertChooseType(2));
		Assert.NotEqual(0, ax.SetCert("SIGN", DN, "", "", "", ""));
	});

	[Fact]
	public void Algorithms() => OnForm(ax =>
	{
		var sha1 = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("abc")));
		Assert.Equal(0, ax.SetAlgorithm("SHA1", "DES"));
		Assert.Equal(sha1, ax.GetBase64HashEnCode("abc"));
		// The cipher name fails validation before either name is stored, so the hash below stays
		// SHA-1.
		Assert.NotEqual(0, ax.SetAlgorithm("SHA256", "NoSuchCipher"));
		Assert.Equal(sha1, ax.GetBase64HashEnCode("abc"));
	});

	[Fact]
	public void Base64AndHash() => OnForm(ax =>
	{
		Assert.Equal("aMOpbGxv", ax.GetBase64Encode("h\u00e9llo"));
		Assert.Equal("h\u00e9llo", ax.GetBase64Decode("aMOpbGxv"));
		Assert.Equal("", ax.GetBase64Decode("not Base64!"));
		Assert.NotEqual(0, ax.GetErrorCode());
		Assert.Equal(Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("abc"))), ax.GetBase64HashEnCode("abc"));
	});

	[Fact]
	public void HeldData() => OnForm(ax =>
	{
		string input = Temp("cd"), output = Path.GetTempFileName();
		Assert.Equal(0, ax.AddData("ab"));
		// AddData and AddFile append, so the held bytes grow from "ab" to "abcd"; the failed
		// AddFile adds nothing.
		Assert.Equal(0, ax.AddFile(input));
		Assert.NotEqual(0, ax.AddFile(input + ".missing"));
		Assert.Equal("abcd", ax.GetData());
		Assert.Equal(output, ax.GetFile(output));
		Assert.Equal("abcd", File.ReadAllText(output));
	});

	[Fact]
	public void ErrorsAreSetByAFailedCallAndClearedByTheNext() => OnForm(ax =>
	{
		Assert.Equal("", ax.GetCertInfo("NOTSET", 1, ""));
		Assert.NotEqual(0, ax.GetErrorCode());
		Assert.NotEqual("", ax.GetErrorMessage());
		var code = ax.SetCertChooseType(7);
		Assert.NotEqual(0, code);
		Assert.Equal(code, ax.GetErrorCode());
		Assert.Equal("eA==", ax.GetBase64Encode("x"));
		Assert.Equal(0, ax.GetErrorCode());
		Assert.Equal("", ax.GetErrorMessage());
	});

	[Fact]
	public void AttachedSignature() => OnForm(ax =>
	{
		var signed = ax.AttachSign(DN, "hello");
		Assert.Equal(0, ax.VerifyAttachedSign(signed));
		Assert.Equal("hello", ax.GetData());
		var bytes = Convert.FromBase64String(signed);
		bytes[bytes.Length - 1] ^= 1;
		Assert.NotEqual(0, ax.VerifyAttachedSign(Convert.ToBase64String(bytes)));
		string input = Temp("file text"), output = Path.GetTempFileName();
		Assert.Equal(ax.AttachSignEx(DN, input, output), File.ReadAllText(output));
		Assert.Equal(0, ax.VerifyAttachedSignEx(output));
		Assert.Equal("file text", ax.GetData());
	});

	[Fact]
	public void DetachedSignature() => OnForm(ax =>
	{
		var signature = ax.DetachSign(DN, "hello");
		Assert.Equal(0, ax.VerifyDetachedSign(signature, "hello"));
		Assert.NotEqual(0, ax.VerifyDetachedSign(signature, "hellO"));
		string input = Temp("file text"), output = Path.GetTempFileName();
		signature = ax.DetachSignEx(DN, input, output);
		Assert.Equal(0, ax.VerifyDetachedSignEx("", output, input));
		Assert.Equal(0, ax.VerifyDetachedSignEx(signature, "", input));
		Assert.NotEqual(0, ax.VerifyDetachedSignEx(signature, "", output));
	});

	[Fact]
	public void Envelope() => OnForm(ax =>
	{
		Assert.Equal(0, ax.DecryptEnvelop(ax.EncryptEnvelop(DN, "secret")));
		Assert.Equal("secret", ax.GetData());
		string input = Temp("file secret"), output = Path.GetTempFileName();
		Assert.Equal(ax.EncryptEnvelopEx(DN, input, output), File.ReadAllText(output));
		Assert.Equal(0, ax.DecryptEnvelopEx(output));
		Assert.Equal("file secret", ax.GetData());
		Assert.Equal("", ax.EncryptEnvelop("CN=Nobody", "secret"));
		Assert.NotEqual(0, ax.GetErrorCode());
	});

	[Fact]
	public void SignedEnvelopeOfHeldData() => OnForm(ax =>
	{
		ax.AddData("held");
		// Empty source text makes CreateSignedEnvelop use the held data, so the round trip gives
		// back "held".
		Assert.Equal(0, ax.VerifySignedEnvelop(ax.CreateSignedEnvelop(DN, DN, "")));
		Assert.Equal("held", ax.GetData());
		string input = Temp("file text"), output = Path.GetTempFileName();
		Assert.Equal(ax.CreateSignedEnvelopEx(DN, DN, input, output), File.ReadAllText(output));
		Assert.Equal(0, ax.VerifySignedEnvelopEx(output));
		Assert.Equal("file text", ax.GetData());
		Assert.Equal("", ax.CreateSignedEnvelop(DN, "CN=Nobody", "text"));
	});
}
