/*
 * Declares the control's two dispatch interfaces as COM imports. _DDalvoNix carries thirty methods
 * that take and return strings and ints, and _DDalvoNixEvents is its event interface, which
 * declares none. On a COM object, an IDispatch interface is called through Invoke with each
 * method's DispId. So the DispId, not the order of declaration, decides which entry of the control
 * a call reaches.
 */
namespace BeldeBex
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The Guid is the interface identifier the runtime asks the COM object for when casting to
	/// this interface, so it must match the control's own.
	/// </summary>
	[ComImport]
	[Guid("af4cce43-8b97-420a-bc46-ab61e4e772b4")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _DDalvoNix
	{
		/// <summary>
		/// DispIds here run 1 to 30 in declaration order; a duplicate would send two methods to the
		/// same entry.
		/// </summary>
		[DispId(1)]
		string GetVersion();
		[DispId(2)]
		int SetCert(string lpstrCertType, string lpstrDN, string lpstrSN, string lpstrEmail, string lpstrDNIssuer, string lpstrCertBase64);
		[DispId(3)]
		int SetCertChooseType(int lType);
		[DispId(4)]
		string GetCertInfo(string pszCertType, int lInfoType, string pszOID);
		[DispId(5)]
		int SetAlgorithm(string lpstrSignAlgo, string lpstrEncAlgo);
		[DispId(6)]
		string AttachSign(string lpstrDN, string pszSrcData);
		[DispId(7)]
		string AttachSignEx(string pszDN, string pszFileName, string pszFileNameOut);
		[DispId(8)]
		int VerifyAttachedSign(string bstrSignedData);
		[DispId(9)]
		int VerifyAttachedSignEx(string bstrFileNameAttached);
		[DispId(10)]
		string DetachSign(string lpstrDN, string pszSrcData);
		[DispId(11)]
		string DetachSignEx(string pszDN, string pszFileName, string pszFileNameOut);
		[DispId(12)]
		int VerifyDetachedSign(string pszSignedData, string pszSrcData);
		[DispId(13)]
		int VerifyDetachedSignEx(string pszSignedData, string pszFileNameDetached, string pszFileName);
		[DispId(14)]
		string EncryptEnvelop(string pszDN, string pszSrcData);
		[DispId(15)]
		string EncryptEnvelopEx(string pszDN, string pszFileName, string pszFileNameOut);
		[DispId(16)]
		int DecryptEnvelop(string pszEvpContent);
		[DispId(17)]
		int DecryptEnvelopEx(string bstrEvpFile);
		[DispId(18)]
		string CreateSignedEnvelop(string bstrSignCertDN, string bstrEncCertDN, string pVarSrcData);
		[DispId(19)]
		string CreateSignedEnvelopEx(string bstrSignCertDN, string bstrEncCertDN, string pbstrFileName, string bstrFileNameOut);
		[DispId(20)]
		int VerifySignedEnvelop(string bstrEnvelop);
		[DispId(21)]
		int VerifySignedEnvelopEx(string bstrEvpFile);
		[DispId(22)]
		string GetBase64Encode(string bstrSrcData);
		[DispId(23)]
		string GetBase64Decode(string bstrBase64Data);
		[DispId(24)]
		int GetErrorCode();
		[DispId(25)]
		string GetBase64HashEnCode(string bstrSrcData);
		[DispId(26)]
		string GetErrorMessage();
		[DispId(27)]
		string GetData();
		[DispId(28)]
		string GetFile(string bstrFileSavePath);
		[DispId(29)]
		int AddData(string bstrSrcData);
		[DispId(30)]
		int AddFile(string bstrSrcFile);
	}

	/// <summary>
	/// With no members declared, nothing on this interface can be called, so no event reaches a
	/// sink through it.
	/// </summary>
	[ComImport]
	[Guid("cc7370bc-6815-4d2b-a150-3378a1bdaced")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _DDalvoNixEvents
	{
	}
}
