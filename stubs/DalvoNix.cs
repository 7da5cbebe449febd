// Working replacement for the ActiveX security control (CLSID 06ca9432-d9bd-4867-8475-770b131e1759),
// a Windows control that can't be had here. It does the control's work with the .NET Framework's
// own certificate, PKCS#7 and hash classes; stubs/AxHost.cs creates it for the wrapper.
namespace BeldeBex
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using System.Security.Cryptography.Pkcs;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;

	[Guid("06ca9432-d9bd-4867-8475-770b131e1759")]
	public class DalvoNix : _DDalvoNix
	{
		private int errorCode;
		private string errorMessage = "";
		private StoreLocation location = StoreLocation.CurrentUser;
		private readonly Dictionary<string, X509Certificate2> current = new Dictionary<string, X509Certificate2>();
		private readonly X509Certificate2Collection given = new X509Certificate2Collection();
		private string signAlgo = "SHA256", encAlgo = "TripleDES";
		private byte[] data = new byte[0];

		// Every call but the two that read the error state runs through Text or Code: they clear
		// the state, and on failure set it and return "" or the nonzero code.
		private string Text(Func<string> call)
		{
			errorCode = 0;
			errorMessage = "";
			try
			{
				return call();
			}
			catch (Exception e)
			{
				errorCode = e.HResult != 0 ? e.HResult : 1;
				errorMessage = e.Message;
				return "";
			}
		}

		private int Code(Action call)
		{
			Text(() => { call(); return ""; });
			return errorCode;
		}

		private static byte[] Utf8(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}

		private static Oid Oid(string name)
		{
			return new Oid(CryptoConfig.MapNameToOID(name) ?? throw new CryptographicException("Unknown algorithm: " + name));
		}

		private X509Certificate2Collection Store()
		{
			var store = new X509Store(StoreName.My, location);
			store.Open(OpenFlags.ReadOnly);
			var certs = new X509Certificate2Collection(store.Certificates);
			store.Close();
			return certs;
		}

		// A certificate by its subject DN, from the store or those handed in with SetCert.
		private X509Certificate2 Find(string dn, bool privateKey)
		{
			var all = Store();
			all.AddRange(given);
			return all.Cast<X509Certificate2>().FirstOrDefault(c => c.Subject == dn && (c.HasPrivateKey || !privateKey))
				?? throw new CryptographicException("No certificate " + (privateKey ? "with a private key " : "") + "for " + dn);
		}

		private static bool Matches(string wanted, string value)
		{
			return string.IsNullOrEmpty(wanted) || string.Equals(wanted, value, StringComparison.OrdinalIgnoreCase);
		}

		// The source text of a sign or envelope call, or the held data where the text is empty.
		private byte[] Source(string text)
		{
			return string.IsNullOrEmpty(text) ? data : Utf8(text);
		}

		private static byte[] ReadBase64(string path)
		{
			return Convert.FromBase64String(File.ReadAllText(path));
		}

		private static string WriteBase64(string path, byte[] result)
		{
			var base64 = Convert.ToBase64String(result);
			File.WriteAllText(path, base64);
			return base64;
		}

		private byte[] Sign(string dn, byte[] content, bool detached)
		{
			var cms = new SignedCms(new ContentInfo(content), detached);
			cms.ComputeSignature(new CmsSigner(Find(dn, true)) { DigestAlgorithm = Oid(signAlgo) });
			return cms.Encode();
		}

		// Checks the signature alone, not the chain; returns the content that it signs.
		private static byte[] Verify(byte[] signature, byte[] detachedContent)
		{
			var cms = detachedContent == null ? new SignedCms() : new SignedCms(new ContentInfo(detachedContent), true);
			cms.Decode(signature);
			cms.CheckSignature(true);
			return cms.ContentInfo.Content;
		}

		private byte[] Envelop(string dn, byte[] content)
		{
			var cms = new EnvelopedCms(new ContentInfo(content), new AlgorithmIdentifier(Oid(encAlgo)));
			cms.Encrypt(new CmsRecipient(Find(dn, false)));
			return cms.Encode();
		}

		private byte[] Open(byte[] envelope)
		{
			var cms = new EnvelopedCms();
			cms.Decode(envelope);
			cms.Decrypt(Store());
			return cms.ContentInfo.Content;
		}

		public string GetVersion() => Text(() => typeof(DalvoNix).Assembly.GetName().Version.ToString());

		public int SetCert(string lpstrCertType, string lpstrDN, string lpstrSN, string lpstrEmail, string lpstrDNIssuer, string lpstrCertBase64) => Code(() =>
		{
			X509Certificate2 cert;
			if (!string.IsNullOrEmpty(lpstrCertBase64))
				given.Add(cert = new X509Certificate2(Convert.FromBase64String(lpstrCertBase64)));
			else
				cert = Store().Cast<X509Certificate2>().FirstOrDefault(c => Matches(lpstrDN, c.Subject) && Matches(lpstrSN, c.SerialNumber)
					&& Matches(lpstrEmail, c.GetNameInfo(X509NameType.EmailName, false)) && Matches(lpstrDNIssuer, c.Issuer))
					?? throw new CryptographicException("No certificate matches");
			current[lpstrCertType] = cert;
		});

		public int SetCertChooseType(int lType) => Code(() =>
		{
			if (lType != (int)StoreLocation.CurrentUser && lType != (int)StoreLocation.LocalMachine)
				throw new ArgumentOutOfRangeException(nameof(lType));
			location = (StoreLocation)lType;
		});

		public string GetCertInfo(string pszCertType, int lInfoType, string pszOID) => Text(() =>
		{
			var cert = current[pszCertType];
			if (!string.IsNullOrEmpty(pszOID))
				return (cert.Extensions[pszOID] ?? throw new CryptographicException("No extension " + pszOID)).Format(false);
			switch (lInfoType)
			{
				case 1: return cert.Subject;
				case 2: return cert.Issuer;
				case 3: return cert.SerialNumber;
				case 4: return cert.NotBefore.ToString("s");
				case 5: return cert.NotAfter.ToString("s");
				case 6: return Convert.ToBase64String(cert.RawData);
				case 7: return cert.GetNameInfo(X509NameType.EmailName, false);
				default: throw new ArgumentOutOfRangeException(nameof(lInfoType));
			}
		});

		public int SetAlgorithm(string lpstrSignAlgo, string lpstrEncAlgo) => Code(() =>
		{
			Oid(lpstrSignAlgo);
			Oid(lpstrEncAlgo);
			signAlgo = lpstrSignAlgo;
			encAlgo = lpstrEncAlgo;
		});

		public string AttachSign(string lpstrDN, string pszSrcData) => Text(() => Convert.ToBase64String(Sign(lpstrDN, Source(pszSrcData), false)));

		public string AttachSignEx(string pszDN, string pszFileName, string pszFileNameOut) => Text(() => WriteBase64(pszFileNameOut, Sign(pszDN, File.ReadAllBytes(pszFileName), false)));

		public int VerifyAttachedSign(string bstrSignedData) => Code(() => data = Verify(Convert.FromBase64String(bstrSignedData), null));

		public int VerifyAttachedSignEx(string bstrFileNameAttached) => Code(() => data = Verify(ReadBase64(bstrFileNameAttached), null));

		public string DetachSign(string lpstrDN, string pszSrcData) => Text(() => Convert.ToBase64String(Sign(lpstrDN, Source(pszSrcData), true)));

		public string DetachSignEx(string pszDN, string pszFileName, string pszFileNameOut) => Text(() => WriteBase64(pszFileNameOut, Sign(pszDN, File.ReadAllBytes(pszFileName), true)));

		public int VerifyDetachedSign(string pszSignedData, string pszSrcData) => Code(() => Verify(Convert.FromBase64String(pszSignedData), Utf8(pszSrcData)));

		public int VerifyDetachedSignEx(string pszSignedData, string pszFileNameDetached, string pszFileName) => Code(() =>
			Verify(string.IsNullOrEmpty(pszSignedData) ? ReadBase64(pszFileNameDetached) : Convert.FromBase64String(pszSignedData), File.ReadAllBytes(pszFileName)));

		public string EncryptEnvelop(string pszDN, string pszSrcData) => Text(() => Convert.ToBase64String(Envelop(pszDN, Source(pszSrcData))));

		public string EncryptEnvelopEx(string pszDN, string pszFileName, string pszFileNameOut) => Text(() => WriteBase64(pszFileNameOut, Envelop(pszDN, File.ReadAllBytes(pszFileName))));

		public int DecryptEnvelop(string pszEvpContent) => Code(() => data = Open(Convert.FromBase64String(pszEvpContent)));

		public int DecryptEnvelopEx(string bstrEvpFile) => Code(() => data = Open(ReadBase64(bstrEvpFile)));

		public string CreateSignedEnvelop(string bstrSignCertDN, string bstrEncCertDN, string pVarSrcData) => Text(() =>
			Convert.ToBase64String(Envelop(bstrEncCertDN, Sign(bstrSignCertDN, Source(pVarSrcData), false))));

		public string CreateSignedEnvelopEx(string bstrSignCertDN, string bstrEncCertDN, string pbstrFileName, string bstrFileNameOut) => Text(() =>
			WriteBase64(bstrFileNameOut, Envelop(bstrEncCertDN, Sign(bstrSignCertDN, File.ReadAllBytes(pbstrFileName), false))));

		public int VerifySignedEnvelop(string bstrEnvelop) => Code(() => data = Verify(Open(Convert.FromBase64String(bstrEnvelop)), null));

		public int VerifySignedEnvelopEx(string bstrEvpFile) => Code(() => data = Verify(Open(ReadBase64(bstrEvpFile)), null));

		public string GetBase64Encode(string bstrSrcData) => Text(() => Convert.ToBase64String(Utf8(bstrSrcData)));

		public string GetBase64Decode(string bstrBase64Data) => Text(() => Encoding.UTF8.GetString(Convert.FromBase64String(bstrBase64Data)));

		public int GetErrorCode() => errorCode;

		public string GetBase64HashEnCode(string bstrSrcData) => Text(() => Convert.ToBase64String(HashAlgorithm.Create(signAlgo).ComputeHash(Utf8(bstrSrcData))));

		public string GetErrorMessage() => errorMessage;

		public string GetData() => Text(() => Encoding.UTF8.GetString(data));

		public string GetFile(string bstrFileSavePath) => Text(() =>
		{
			File.WriteAllBytes(bstrFileSavePath, data);
			return bstrFileSavePath;
		});

		public int AddData(string bstrSrcData) => Code(() => data = data.Concat(Utf8(bstrSrcData)).ToArray());

		public int AddFile(string bstrSrcFile) => Code(() => data = data.Concat(File.ReadAllBytes(bstrSrcFile)).ToArray());
	}
}
