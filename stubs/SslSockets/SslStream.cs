// Stand-in for the commercial socket library Dart.PowerTCP.SslSockets, which no registry serves:
// the TLS stream, its certificate events and the certificate type, on System.Net.Security.
using System;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Dart.PowerTCP.SslSockets
{
	public class Certificate
	{
		public Certificate(X509Certificate2 certificate)
		{
			X509 = certificate;
		}

		public X509Certificate2 X509 { get; private set; }

		public string Description
		{
			get { return X509.Subject + " (issued by " + X509.Issuer + ")"; }
		}
	}

	public class CertificateReceivedEventArgs : EventArgs
	{
		public CertificateReceivedEventArgs(Certificate certificate, bool accept)
		{
			Certificate = certificate;
			Accept = accept;
		}

		public Certificate Certificate { get; private set; }
		public bool Accept { get; set; }
	}

	public delegate void CertificateReceivedEventHandler(object sender, CertificateReceivedEventArgs e);

	/// <summary>
	/// Runs a TLS client handshake over the stream it wraps before the first byte goes either way.
	/// With UseAuthentication false the server's certificate is not checked; with true,
	/// CertificateReceived tells whether it validated, and the session goes on.
	/// </summary>
	public class SslStream : Stream
	{
		private readonly Stream inner;
		private System.Net.Security.SslStream tls;

		public SslStream(Stream inner)
		{
			this.inner = inner;
		}

		public bool UseAuthentication { get; set; }

		/// <summary>The client certificate sent when the server asks for one.</summary>
		public Certificate Certificate { get; set; }

		public event CertificateReceivedEventHandler CertificateReceived;
		public event EventHandler CertificateRequested;
		public event EventHandler EndAuthentication;

		private Stream Tls
		{
			get
			{
				if (tls == null)
				{
					tls = new System.Net.Security.SslStream(inner, false, ValidateServer, SelectClientCertificate);
					tls.AuthenticateAsClient("", null, SslProtocols.Tls12, false);
					if (EndAuthentication != null)
						EndAuthentication(this, EventArgs.Empty);
				}
				return tls;
			}
		}

		private bool ValidateServer(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (UseAuthentication && CertificateReceived != null)
				CertificateReceived(this, new CertificateReceivedEventArgs(new Certificate(new X509Certificate2(certificate)), errors == SslPolicyErrors.None));
			return true;
		}

		private X509Certificate SelectClientCertificate(object sender, string targetHost, X509CertificateCollection localCertificates,
			X509Certificate remoteCertificate, string[] acceptableIssuers)
		{
			// Called during the handshake only when the server asks for a client certificate.
			if (remoteCertificate != null && CertificateRequested != null)
				CertificateRequested(this, EventArgs.Empty);
			return Certificate == null ? null : Certificate.X509;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override int Read(byte[] buffer, int offset, int count) { return Tls.Read(buffer, offset, count); }
		public override void Write(byte[] buffer, int offset, int count) { Tls.Write(buffer, offset, count); }
		public override void Flush() { if (tls != null) tls.Flush(); }

		public override void Close()
		{
			if (tls != null)
				tls.Close();
			inner.Close();
			base.Close();
		}

		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
