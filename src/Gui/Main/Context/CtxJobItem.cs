/*
 * Wraps a JobBase as a bindable list item. The constructor stores the job and calls Refresh, which
 * copies the job's name, configured type and status into properties that raise a change
 * notification only when the new value differs. The status is also mapped to an icon path, and
 * each status change rebuilds the tooltip. Nothing here observes the job itself, so Refresh must
 * be called again after the job changes.
 */
using De.Selveria.ZRobocopy.Gui.Helper;
using De.Selveria.ZRobocopy.Robo.Jobs;
using System;
using System.Text;

namespace De.Selveria.ZRobocopy.Gui.Main.Context
{
    public class CtxJobItem : ContextBase
    {
        #region Fields

        /// <summary>
        /// Pack-style resource paths that Refresh assigns to StatusImage, one for each handled
        /// JobStatus value.
        /// </summary>
        public const string ImgWait = "/Resources/images/lv_wait.png";
        public const string ImgWaitForUpload = "/Resources/images/lv_wait_for_upload.png";
        public const string ImgError = "/Resources/images/lv_error.png";
        public const string ImgStopped = "/Resources/images/lv_Stopped.png";
        public const string ImgUpload = "/Resources/images/lv_upload.png";

        private string _status;
        private string _type;
        private string _jobName;
        /// <summary>
        /// Set once in the constructor and never null afterwards; Refresh reads name, config and
        /// status from it on every call.
        /// </summary>
        private readonly JobBase _job;
        private string _statusImage;
        private string _jobToolTip;

        #endregion Fields

        #region Properties

        public string Status
        {
            get => _status;
            // The tooltip is rebuilt only when the status text actually changes, so a changed
            // source or target directory with an unchanged status leaves the old tooltip in place.
            set { if (value != _status) { _status = value; OnPropertyChanged(nameof(Status));
                    StringBuilder toolTip = new StringBuilder();
                    // Reads the job's live status rather than the assigned value; during Refresh
                    // both are the same.
                    toolTip.AppendLine(string.Format("Status: {0}", _job.Status));
                    toolTip.AppendLine("Source-Dir: " + _job?.JobConfig?.SourceDir);
                    toolTip.AppendLine("Target-Dir: " + _job?.JobConfig?.TargetDir);
                    JobToolTip = toolTip.ToString();
                } }
        }
        public string Type
        {
            get => _type;
            set { if (value != _type) { _type = value; OnPropertyChanged(nameof(Type)); } }
        }

        public string JobName
        {
            get => _jobName;
            set { if (value != _jobName) { _jobName = value; OnPropertyChanged(nameof(JobName)); } }
        }

        public string StatusImage
        {
            get => _statusImage;
            set
            {
                if (value != _statusImage)
                {
                    _statusImage = value;
                    OnPropertyChanged(nameof(StatusImage));
                }
            }
        }

        public string JobToolTip
        {
            get => _jobToolTip;
            set
            {
                if (value != _jobToolTip)
                {
                    _jobToolTip = value;
                    OnPropertyChanged(nameof(JobToolTip));
                }
            }
        }

        #endregion Properties

        #region Constructor

        public CtxJobItem(JobBase job)
        {
            // The null check comes before Refresh, because Refresh dereferences the job.
            _job = job ?? throw new ArgumentNullException(nameof(job));


            Refresh();
        }

        #endregion Constructor

        /// <summary>
        /// Property setters skip unchanged values, so calling this repeatedly raises notifications
        /// only for what differs.
        /// </summary>
        public void Refresh()
        {
            JobName = _job.Name;
            Type = _job.JobConfig.Type.ToString();
            Status = _job.Status.ToString();
            // A status with no case here leaves StatusImage at its previous value, which is null
            // for an item that has never matched a case.
            switch (_job.Status)
            {
                case JobStatus.Wait:
                    StatusImage = ImgWait;
                    break;

                // WaitForUpdate is shown with the wait-for-upload icon.
                case JobStatus.WaitForUpdate:
                    StatusImage = ImgWaitForUpload;
                    break;

                case JobStatus.Upload:
                    StatusImage = ImgUpload;
                    break;

                case JobStatus.Stopped:
                    StatusImage = ImgStopped;
                    break;

                case JobStatus.Error:
                    StatusImage = ImgError;
                    break;
            }
        }
    }
}
