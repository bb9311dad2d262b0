/*
 * A view that shows patient and file pairs as rows: the patient number and name go in the first
 * column and the file path in the second.
 */
using System;
using System.Windows.Forms;
using Galrerio.Clients.Contract;
using Galrerio.Entity.Clients.Core;
using Galrerio.Entity.Clients.Medical;

namespace CoreMediaBridge.View
{
    public class LogView : BaseView, ILogView, IFileListView
    {
        private readonly ListView _fileList;

        public LogView()
        {
            _fileList = new ListView { Dock = DockStyle.Fill, View = System.Windows.Forms.View.Details, FullRowSelect = true };
            _fileList.Columns.Add("Patient", 240);
            _fileList.Columns.Add("File", 380);
            Controls.Add(_fileList);
        }

        public void AddLineItem(Patient patient, TemporaryFile file)
        {
            // When called off the UI thread, the call is re-posted with BeginInvoke and returns
            // before the row exists, so a caller that reads the list right afterwards may still
            // find it empty.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => AddLineItem(patient, file)));
                return;
            }
            _fileList.Items.Add(new ListViewItem(new[] { $"{patient.PatientNo} {patient.Firstname} {patient.Lastname}", file.FullPath }));
        }
    }
}
