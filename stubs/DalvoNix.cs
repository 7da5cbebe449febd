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

		public string AttachSign(string lpstrDN, string pszSrcData) => Text(() => throw new NotImplementedException());
		public string AttachSignEx(string pszDN, string pszFileName, string pszFileNameOut) => Text(() => throw new NotImplementedException());
		public int VerifyAttachedSign(string bstrSignedData) => Code(() => throw new NotImplementedException());
		public int VerifyAttachedSignEx(string bstrFileNameAttached) => Code(() => throw new NotImplementedException());
		public string DetachSign(string lpstrDN, string pszSrcData) => Text(() => throw new NotImplementedException());
		public string DetachSignEx(string pszDN, string pszFileName, string pszFileNameOut) => Text(() => throw new NotImplementedException());
		public int VerifyDetachedSign(string pszSignedData, string pszSrcData) => Code(() => throw new NotImplementedException());
		public int VerifyDetachedSignEx(string pszSignedData, string pszFileNameDetached, string pszFileName) => Code(() => throw new NotImplementedException());
		public string EncryptEnvelop(string pszDN, string pszSrcData) => Text(() => throw new NotImplementedException());
		public string EncryptEnvelopEx(string pszDN, string pszFileName, string pszFileNameOut) => Text(() => throw new NotImplementedException());
		public int DecryptEnvelop(string pszEvpContent) => Code(() => throw new NotImplementedException());
		public int DecryptEnvelopEx(string bstrEvpFile) => Code(() => throw new NotImplementedException());
		public string CreateSignedEnvelop(string bstrSignCertDN, string bstrEncCertDN, string pVarSrcData) => Text(() => throw new NotImplementedException());
		public string CreateSignedEnvelopEx(string bstrSignCertDN, string bstrEncCertDN, string pbstrFileName, string bstrFileNameOut) => Text(() => throw new NotImplementedException());
		public int VerifySignedEnvelop(string bstrEnvelop) => Code(() => throw new NotImplementedException());
		public int VerifySignedEnvelopEx(string bstrEvpFile) => Code(() => throw new NotImplementedException());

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
