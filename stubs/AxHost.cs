// Stand-in for the ActiveX hosting of System.Windows.Forms.AxHost, which Mono does not implement.
// Compiled with the wrapper's sources in place of Mono's AxHost. Its registry is its own assembly:
// when the handle is created it creates the class there whose Guid is the CLSID, then attaches it
// as AxHost does.
namespace System.Windows.Forms
{
	using System;
	using System.Linq;

	public abstract class AxHost : Control
	{
		private readonly Guid clsid;
		private object ocx;

		protected AxHost(string clsid)
		{
			this.clsid = new Guid(clsid);
		}

		public object GetOcx()
		{
			return ocx;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			ocx = Activator.CreateInstance(typeof(AxHost).Assembly.GetTypes().First(t => t.IsClass && t.GUID == clsid));
			AttachInterfaces();
			CreateSink();
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			DetachSink();
			base.OnHandleDestroyed(e);
		}

		protected virtual void AttachInterfaces()
		{
		}

		protected virtual void CreateSink()
		{
		}

		protected virtual void DetachSink()
		{
		}

		public enum ActiveXInvokeKind
		{
			MethodInvoke
		}

		[AttributeUsage(AttributeTargets.Class)]
		public sealed class ClsidAttribute : Attribute
		{
			public ClsidAttribute(string clsid)
			{
			}
		}

		public class InvalidActiveXStateException : Exception
		{
			public InvalidActiveXStateException(string name, ActiveXInvokeKind kind)
				: base(kind + " " + name + ": the ActiveX control is not created")
			{
			}
		}

		// Holds the connection of a sink to its source; the control raises no events to deliver.
		public class ConnectionPointCookie
		{
			private object source, sink;

			public ConnectionPointCookie(object source, object sink, Type events)
			{
				this.source = source;
				this.sink = sink;
			}

			public void Disconnect()
			{
				source = sink = null;
			}
		}
	}
}
