/*
 * Wraps a COM ActiveX control in a Windows Forms AxHost so managed code can call it like a
 * control. Each public method checks that the control's interface is attached and then passes its
 * arguments through unchanged, returning the control's own string or integer result. AxHost
 * lifecycle overrides populate the shared ocx and cookie fields: AttachInterfaces obtains the
 * interface, CreateSink connects an event sink using it, and DetachSink disconnects that sink.
 * Until AttachInterfaces succeeds, ocx is null and every method throws
 * InvalidActiveXStateException.
 */
namespace AxBeldeBex
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The CLSID here and the string passed to the base constructor are the same value, so a change
	/// to one must be made to both.
	/// </summary>
	[AxHost.ClsidAttribute("{06ca9432-d9bd-4867-8475-770b131e1759}")]
	[DesignTimeVisible(true)]
	public class AxDalvoNix : AxHost
	{
		/// <summary>
		/// Typed COM interface of the hosted control. It is set only in AttachInterfaces, and every
		/// wrapper method reads it.
		/// </summary>
		private BeldeBex._DDalvoNix ocx;
		/// <summary>
		/// Sink object handed to the control's connection point. It is created in CreateSink and
		/// kept alive for as long as the connection lasts.
		/// </summary>
		private AxDalvoNixEventMulticaster eventMulticaster;
		/// <summary>
		/// Connection to the control's event source. It is non-null only if CreateSink got as far
		/// as connecting, and DetachSink uses it to disconnect.
		/// </summary>
		private AxHost.ConnectionPointCookie cookie;

		/// <summary>
		/// AxHost creates the COM object from this CLSID string; the constructor body has nothing
		/// else to set up.
		/// </summary>
		public AxDalvoNix() : 
			base("06ca9432-d9bd-4867-8475-770b131e1759")
		{
		}

		/// <summary>
		/// The null check reports the method name and MethodInvoke kind, so a call made before the
		/// control is attached fails with a managed exception instead of a null reference. Every
		/// wrapper below follows the same pattern.
		/// </summary>
		public virtual string GetVersion()
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("GetVersion", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.GetVersion();
			return ret;
		}

		/// <summary>
		/// All six strings go through to the control as given. The integer comes straight from the
		/// control, and this wrapper neither checks nor interprets it.
		/// </summary>
		public virtual int SetCert(string lpstrCertType, string lpstrDN, string lpstrSN, string lpstrEmail, string lpstrDNIssuer, string lpstrCertBase64)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("SetCert", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.SetCert(lpstrCertType, lpstrDN, lpstrSN, lpstrEmail, lpstrDNIssuer, lpstrCertBase64);
			return ret;
		}

		public virtual int SetCertChooseType(int lType)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("SetCertChooseType", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.SetCertChooseType(lType);
			return ret;
		}

		public virtual string GetCertInfo(string pszCertType, int lInfoType, string pszOID)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("GetCertInfo", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.GetCertInfo(pszCertType, lInfoType, pszOID);
			return ret;
		}

		public virtual int SetAlgorithm(string lpstrSignAlgo, string lpstrEncAlgo)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("SetAlgorithm", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.SetAlgorithm(lpstrSignAlgo, lpstrEncAlgo);
			return ret;
		}

		/// <summary>
		/// The returned string is whatever the control produces. For details of a failure, callers
		/// can query GetErrorCode or GetErrorMessage on the same instance.
		/// </summary>
		public virtual string AttachSign(string lpstrDN, string pszSrcData)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("AttachSign", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.AttachSign(lpstrDN, pszSrcData);
			return ret;
		}

		/// <summary>
		/// This variant takes an input and an output file name instead of in-memory data, and the
		/// wrapper passes both paths through without checking them.
		/// </summary>
		public virtual string AttachSignEx(string pszDN, string pszFileName, string pszFileNameOut)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("AttachSignEx", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.AttachSignEx(pszDN, pszFileName, pszFileNameOut);
			return ret;
		}

		/// <summary>
		/// The integer result is returned unchanged; its meaning is defined by the control.
		/// </summary>
		public virtual int VerifyAttachedSign(string bstrSignedData)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("VerifyAttachedSign", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.VerifyAttachedSign(bstrSignedData);
			return ret;
		}

		public virtual int VerifyAttachedSignEx(string bstrFileNameAttached)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("VerifyAttachedSignEx", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.VerifyAttachedSignEx(bstrFileNameAttached);
			return ret;
		}

		public virtual string DetachSign(string lpstrDN, string pszSrcData)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("DetachSign", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.DetachSign(lpstrDN, pszSrcData);
			return ret;
		}

		public virtual string DetachSignEx(string pszDN, string pszFileName, string pszFileNameOut)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("DetachSignEx", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.DetachSignEx(pszDN, pszFileName, pszFileNameOut);
			return ret;
		}

		public virtual int VerifyDetachedSign(string pszSignedData, string pszSrcData)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("VerifyDetachedSign", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.VerifyDetachedSign(pszSignedData, pszSrcData);
			return ret;
		}

		public virtual int VerifyDetachedSignEx(string pszSignedData, string pszFileNameDetached, string pszFileName)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("VerifyDetachedSignEx", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.VerifyDetachedSignEx(pszSignedData, pszFileNameDetached, pszFileName);
			return ret;
		}

		public virtual string EncryptEnvelop(string pszDN, string pszSrcData)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("EncryptEnvelop", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.EncryptEnvelop(pszDN, pszSrcData);
			return ret;
		}

		public virtual string EncryptEnvelopEx(string pszDN, string pszFileName, string pszFileNameOut)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("EncryptEnvelopEx", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.EncryptEnvelopEx(pszDN, pszFileName, pszFileNameOut);
			return ret;
		}

		/// <summary>
		/// The result here is an integer rather than the decrypted content; GetData and GetFile are
		/// the members of this class that return data or write it to a path.
		/// </summary>
		public virtual int DecryptEnvelop(string pszEvpContent)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("DecryptEnvelop", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.DecryptEnvelop(pszEvpContent);
			return ret;
		}

		public virtual int DecryptEnvelopEx(string bstrEvpFile)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("DecryptEnvelopEx", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.DecryptEnvelopEx(bstrEvpFile);
			return ret;
		}

		public virtual string CreateSignedEnvelop(string bstrSignCertDN, string bstrEncCertDN, string pVarSrcData)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("CreateSignedEnvelop", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.CreateSignedEnvelop(bstrSignCertDN, bstrEncCertDN, pVarSrcData);
			return ret;
		}

		public virtual string CreateSignedEnvelopEx(string bstrSignCertDN, string bstrEncCertDN, string pbstrFileName, string bstrFileNameOut)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("CreateSignedEnvelopEx", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.CreateSignedEnvelopEx(bstrSignCertDN, bstrEncCertDN, pbstrFileName, bstrFileNameOut);
			return ret;
		}

		public virtual int VerifySignedEnvelop(string bstrEnvelop)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("VerifySignedEnvelop", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.VerifySignedEnvelop(bstrEnvelop);
			return ret;
		}

		public virtual int VerifySignedEnvelopEx(string bstrEvpFile)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("VerifySignedEnvelopEx", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.VerifySignedEnvelopEx(bstrEvpFile);
			return ret;
		}

		public virtual string GetBase64Encode(string bstrSrcData)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("GetBase64Encode", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.GetBase64Encode(bstrSrcData);
			return ret;
		}

		public virtual string GetBase64Decode(string bstrBase64Data)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("GetBase64Decode", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.GetBase64Decode(bstrBase64Data);
			return ret;
		}

		/// <summary>
		/// This reads state held inside the control, so its value relates to earlier calls made on
		/// the same control instance.
		/// </summary>
		public virtual int GetErrorCode()
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("GetErrorCode", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.GetErrorCode();
			return ret;
		}

		public virtual string GetBase64HashEnCode(string bstrSrcData)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("GetBase64HashEnCode", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.GetBase64HashEnCode(bstrSrcData);
			return ret;
		}

		public virtual string GetErrorMessage()
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("GetErrorMessage", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.GetErrorMessage();
			return ret;
		}

		/// <summary>
		/// This takes no arguments and simply returns what the control gives back at that moment.
		/// </summary>
		public virtual string GetData()
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("GetData", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.GetData();
			return ret;
		}

		public virtual string GetFile(string bstrFileSavePath)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("GetFile", AxHost.ActiveXInvokeKind.MethodInvoke);
			string ret = this.ocx.GetFile(bstrFileSavePath);
			return ret;
		}

		/// <summary>
		/// Data and files are handed to the control one call at a time; the wrapper keeps no list
		/// of its own.
		/// </summary>
		public virtual int AddData(string bstrSrcData)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("AddData", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.AddData(bstrSrcData);
			return ret;
		}

		public virtual int AddFile(string bstrSrcFile)
		{
			if (ocx == null)
				throw new AxHost.InvalidActiveXStateException("AddFile", AxHost.ActiveXInvokeKind.MethodInvoke);
			int ret = this.ocx.AddFile(bstrSrcFile);
			return ret;
		}
		/// <summary>
		/// AxHost calls this override to hook up events. It uses ocx, so it depends on
		/// AttachInterfaces having already set that field.
		/// </summary>
		protected override void CreateSink()
		{
			// Any failure here is caught and ignored, and the control stays usable without events.
			// If the multicaster was created but the cookie constructor threw, cookie stays unset.
			try 
			{
				eventMulticaster = new AxDalvoNixEventMulticaster(this);
				// ConnectionPointCookie looks up the connection point for the given events
				// interface on ocx and advises it with eventMulticaster. It throws if the object
				// offers no such point or the sink does not implement the interface.
				cookie = new AxHost.ConnectionPointCookie(ocx, eventMulticaster, typeof(BeldeBex._DDalvoNixEvents));
			} 
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// AxHost calls this override to undo CreateSink.
		/// </summary>
		protected override void DetachSink()
		{
			try 
			{
				// If CreateSink never assigned cookie, this dereference throws
				// NullReferenceException, which the catch below absorbs.
				cookie.Disconnect();
			} 
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// AxHost calls this override once the underlying COM object exists, and this is the only
		/// place ocx is assigned.
		/// </summary>
		protected override void AttachInterfaces()
		{
			try 
			{
				// If GetOcx throws, or the object does not implement the interface and the cast
				// fails, the exception is ignored and ocx keeps its previous value, which starts
				// out null.
				this.ocx = (BeldeBex._DDalvoNix) this.GetOcx();
			} 
			catch (Exception)
			{
			}
		}


	}




	/// <summary>
	/// With ClassInterfaceType.None, no automatic class interface is generated, so COM sees this
	/// sink only through the interfaces it implements.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class AxDalvoNixEventMulticaster : BeldeBex._DDalvoNixEvents
	{
		/// <summary>
		/// Holds the host control, which is the object events would be raised on.
		/// </summary>
		private AxDalvoNix parent;

		/// <summary>
		/// AxDalvoNix.CreateSink passes itself as parent, so each sink belongs to exactly one host.
		/// </summary>
		public AxDalvoNixEventMulticaster(AxDalvoNix parent)
		{
			this.parent = parent;
		}
	}

}
