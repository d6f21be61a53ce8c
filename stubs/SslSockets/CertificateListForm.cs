// Stand-in for the commercial socket library Dart.PowerTCP.SslSockets, which no registry serves:
// the dialog that lets the user pick a client certificate from the certificate store.
using System;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Dart.PowerTCP.SslSockets
{
	public class CertificateListForm : Form
	{
		private readonly ListBox certificateList = new ListBox();

		/// <param name="userStore">List the current user's personal certificates.</param>
		/// <param name="machineStore">List the local machine's personal certificates.</param>
		public CertificateListForm(bool userStore, bool machineStore)
		{
			Text = "Select a certificate";
			ClientSize = new Size(420, 240);
			certificateList.SetBounds(8, 8, 404, 188);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(256, 204, 75, 25);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(337, 204, 75, 25);
			Controls.AddRange(new Control[] { certificateList, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			if (userStore)
				AddStore(StoreLocation.CurrentUser);
			if (machineStore)
				AddStore(StoreLocation.LocalMachine);
		}

		private void AddStore(StoreLocation location)
		{
			X509Store store = new X509Store(StoreName.My, location);
			try
			{
				store.Open(OpenFlags.ReadOnly);
				foreach (X509Certificate2 certificate in store.Certificates)
					certificateList.Items.Add(new Certificate(certificate));
			}
			catch (Exception)
			{
			}
			finally
			{
				store.Close();
			}
			certificateList.DisplayMember = "Description";
		}

		public Certificate SelectedCertificate
		{
			get { return (Certificate)certificateList.SelectedItem; }
		}
	}
}
