namespace DiscoveryTool
{
    using System.Diagnostics;

    internal class UsersMotionDetectionSettings
    {
        private const string MOTION_ACTION_EVENT_RECORD = "Record";
        private const string MOTION_ACTION_EVENT_EMAIL = "Email";
        private const string MOTION_ACTION_EVENT_FTP = "FTP";
        private const string MOTION_ACTION_EVENT_CIFS = "CIFS";

        private bool isActionEvent_Record_Set = false;
        private bool isActionEvent_Email_Set = false;
        private bool isActionEvent_FTP_Set = false;
        private bool isActionEvent_CIFS_Set = false;
        private bool modified = false;
        private bool motionDetectionEnable = false;
        private bool email_UseAuthenticationToLog = false;
        private bool ftp_SecureFTP = false;
        private bool ftp_LimitTransferRate = false;

        private string sensitivity = "";
        private string action = "";
        private string motionDetectionMask = "";
        private string streamNumber = "";
        private string record_RecordSource = "";
        private string record_PostEvent = "";
        private string record_PreEvent = "";
        private string email_MailServer = "";
        private string email_ServerPort = "";
        private string email_FromAddress = "";
        private string email_ToAddress = "";
        private string email_Username = "";
        private string email_Password = "";
        private string ftp_FTPServer = "";
        private string ftp_FTPPort = "";
        private string ftp_Username = "";
        private string ftp_Password = "";
        private string ftp_UploadPath = "";
        private string ftp_MaxTransferRate = "";
        private string cifs_NetworkPath = "";
        private string cifs_DomainName = "";
        private string cifs_Username = "";
        private string cifs_Password = "";

        public UsersMotionDetectionSettings()
        {
        }

        // PUBLIC PROPERTIES
        public bool Modified
        {
            get { return this.modified; }
            set { this.modified = value; }
        }

        public bool MotionDetectionEnabled
        {
            get { return this.motionDetectionEnable; }
            set { this.motionDetectionEnable = value; }
        }

        public string StreamNumber
        {
            get { return this.streamNumber; }
            set { this.streamNumber = value; }
        }

        public string Sensitivity
        {
            get { return this.sensitivity; }
            set { this.sensitivity = value; }
        }

        public string Action
        {
            get { return this.action; }
            set { this.action = value; }
        }

        public string MotionDetectionMask
        {
            get { return this.motionDetectionMask; }
            set { this.motionDetectionMask = value; }
        }

        public bool ActionEvent_Record
        {
            get { return this.isActionEvent_Record_Set; }
            set { this.isActionEvent_Record_Set = value; }
        }

        public bool ActionEvent_Email
        {
            get { return this.isActionEvent_Email_Set; }
            set { this.isActionEvent_Email_Set = value; }
        }

        public bool ActionEvent_FTP
        {
            get { return this.isActionEvent_FTP_Set; }
            set { this.isActionEvent_FTP_Set = value; }
        }

        public bool ActionEvent_CIFS
        {
            get { return this.isActionEvent_CIFS_Set; }
            set { this.isActionEvent_CIFS_Set = value; }
        }

        public string Record_RecordSource
        {
            get { return this.record_RecordSource; }
            set { this.record_RecordSource = value; }
        }

        public string Record_PostEvent
        {
            get { return this.record_PostEvent; }
            set { this.record_PostEvent = value; }
        }

        public string Record_PreEvent
        {
            get { return this.record_PreEvent; }
            set { this.record_PreEvent = value; }
        }

        public string Email_MailServer
        {
            get { return this.email_MailServer; }
            set { this.email_MailServer = value; }
        }

        public string Email_ServerPort
        {
            get { return this.email_ServerPort; }
            set { this.email_ServerPort = value; }
        }

        public string Email_FromAddress
        {
            get { return this.email_FromAddress; }
            set { this.email_FromAddress = value; }
        }

        public string Email_ToAddress
        {
            get { return this.email_ToAddress; }
            set { this.email_ToAddress = value; }
        }

        public bool Email_UseAuthenticationToLog
        {
            get { return this.email_UseAuthenticationToLog; }
            set { this.email_UseAuthenticationToLog = value; }
        }

        public string Email_Username
        {
            get { return this.email_Username; }
            set { this.email_Username = value; }
        }

        public string Email_Password
        {
            get { return this.email_Password; }
            set { this.email_Password = value; }
        }

        public bool FTP_SecureFTP
        {
            get { return this.ftp_SecureFTP; }
            set { this.ftp_SecureFTP = value; }
        }

        public string FTP_FTPServer
        {
            get { return this.ftp_FTPServer; }
            set { this.ftp_FTPServer = value; }
        }

        public string FTP_FTPPort
        {
            get { return this.ftp_FTPPort; }
            set { this.ftp_FTPPort = value; }
        }

        public string FTP_Username
        {
            get { return this.ftp_Username; }
            set { this.ftp_Username = value; }
        }

        public string FTP_Password
        {
            get { return this.ftp_Password; }
            set { this.ftp_Password = value; }
        }

        public string FTP_UploadPath
        {
            get { return this.ftp_UploadPath; }
            set { this.ftp_UploadPath = value; }
        }

        public bool FTP_LimitTransferRate
        {
            get { return this.ftp_LimitTransferRate; }
            set { this.ftp_LimitTransferRate = value; }
        }

        public string FTP_MaxTransferRate
        {
            get { return this.ftp_MaxTransferRate; }
            set { this.ftp_MaxTransferRate = value; }
        }

        public string CIFS_NetworkPath
        {
            get { return this.cifs_NetworkPath; }
            set { this.cifs_NetworkPath = value; }
        }

        public string CIFS_DomainName
        {
            get { return this.cifs_DomainName; }
            set { this.cifs_DomainName = value; }
        }

        public string CIFS_Username
        {
            get { return this.cifs_Username; }
            set { this.cifs_Username = value; }
        }

        public string CIFS_Password
        {
            get { return this.cifs_Password; }
            set { this.cifs_Password = value; }
        }

        // GENERAL TAB
        public void SetMotionDetectionSettings(string value)
        {
            int pos;
            int i = 0;
            string[] arry = new string[4];
            const string delim = ";";

            try
            {
                if (value.Equals("0"))
                {
                    this.motionDetectionEnable = false;
                }
                else
                {
                    this.motionDetectionEnable = true;

                    while (value.Contains(delim))
                    {
                        pos = value.IndexOf(delim);
                        arry[i] = value.Substring(0, pos);
                        value = value.Substring(pos + 1);
                        i++;
                    }
                    arry[3] = value;

                    this.sensitivity = arry[1];
                    this.action = arry[2];
                    this.streamNumber = arry[3];

                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        public void SetMotionDetectionEvents(string value)
        {
            // Initialise values
            this.isActionEvent_Record_Set = false;
            this.isActionEvent_Email_Set = false;
            this.isActionEvent_FTP_Set = false;
            this.isActionEvent_CIFS_Set = false;

            if (value.Contains(MOTION_ACTION_EVENT_RECORD))
            {
                this.isActionEvent_Record_Set = true;
            }

            if (value.Contains(MOTION_ACTION_EVENT_EMAIL))
            {
                this.isActionEvent_Email_Set = true;
            }

            if (value.Contains(MOTION_ACTION_EVENT_FTP))
            {
                this.isActionEvent_FTP_Set = true;
            }

            if (value.Contains(MOTION_ACTION_EVENT_CIFS))
            {
                this.isActionEvent_CIFS_Set = true;
            }
        }

        public void SetMotionDetectionMask(string value)
        {
            int pos = value.IndexOf(";");
            this.motionDetectionMask = value.Substring(pos + 1);
        }

        // RECORD TAB
        public void SetMotionDetectionEvent_Record(string value)
        {
            int pos;
            int i = 0;
            string[] arry = new string[4];
            const string delim = ";";

            try
            {
                while (value.Contains(delim))
                {
                    pos = value.IndexOf(delim);
                    arry[i] = value.Substring(0, pos);
                    value = value.Substring(pos + 1);
                    i++;
                }
                arry[3] = value;

                this.record_RecordSource = arry[1];
                this.record_PostEvent = arry[2];
                this.record_PreEvent = arry[3];
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        // EMAIL TAB
        public void SetMotionDetectionEvent_Email(string value)
        {
            int pos;
            int i = 0;
            int Count_of_Items;
            const string delim = ";";

            Count_of_Items = this.CountNumberOfItems(value);
            string[] arry = new string[Count_of_Items];

            try
            {
                while (value.Contains(delim))
                {
                    pos = value.IndexOf(delim);
                    arry[i] = value.Substring(0, pos);
                    value = value.Substring(pos + 1);
                    i++;
                }
                arry[Count_of_Items - 1] = value;

                this.email_MailServer = arry[0];
                this.email_ServerPort = arry[1];
                this.email_FromAddress = arry[2];
                this.email_ToAddress = arry[3];
                this.email_UseAuthenticationToLog = this.ConvertStringToBool(arry[4]);

                if (this.email_UseAuthenticationToLog)
                {
                    this.email_Username = arry[5];
                    this.email_Password = arry[6];
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }
        
        // FTP TAB
        public void SetMotionDetectionEvent_FTP(string value)
        {
            int pos;
            int i = 0;
            int Count_of_Items;
            const string delim = ";";

            Count_of_Items = this.CountNumberOfItems(value);
            string[] arry = new string[Count_of_Items];

            try
            {
                while (value.Contains(delim))
                {
                    pos = value.IndexOf(delim);
                    arry[i] = value.Substring(0, pos);
                    value = value.Substring(pos + 1);
                    i++;
                }
                arry[Count_of_Items - 1] = value;

                this.ftp_SecureFTP = this.ConvertStringToBool(arry[1]);
                this.ftp_FTPServer = arry[2];
                this.ftp_FTPPort = arry[3];
                this.ftp_Username = arry[4];
                this.ftp_Password = arry[5];
                this.ftp_UploadPath = arry[6];
                this.ftp_LimitTransferRate = this.ConvertStringToBool(arry[7]);

                if (this.ftp_LimitTransferRate)
                {
                    this.ftp_MaxTransferRate = arry[8];
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        // CIFS TAB
        public void SetMotionDetectionEvent_CIFS(string value)
        {
            int pos;
            int i = 0;
            const string delim = ";";
            string[] arry = new string[5];

            try
            {
                while (value.Contains(delim))
                {
                    pos = value.IndexOf(delim);
                    arry[i] = value.Substring(0, pos);
                    value = value.Substring(pos + 1);
                    i++;
                }
                arry[4] = value;

                this.cifs_NetworkPath = arry[1];
                this.cifs_DomainName = arry[2];
                this.cifs_Username = arry[3];
                this.cifs_Password = arry[4];

            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        // GENERAL CLASS METHODS
        private int CountNumberOfItems(string value)
        {
            int count = 0;
            int pos;
            int i = 0;
            const string delim = ";";

            try
            {
                while (value.Contains(delim))
                {
                    pos = value.IndexOf(delim);
                    count++;
                    value = value.Substring(pos + 1);
                    i++;
                }
                count++;
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            return count;
        }

        private bool ConvertStringToBool(string value)
        {
            if (value.Equals("0"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

    }
    public class UsersStreamConfigurationSettings
    {
        private string defaultStreamCodec = "H264";
        private string defaultStreamResolution = "1280x720";
        private string defaultStreamFrameRate = "10";
        private string defaultStreamGOPLenght = "30";
        private string defaultStreamRateControl = "VBR";
        private string defaultStreamVBRQuality = DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_MEDIUM;
        private string streamNumber = "";
        private string streamCodec = "";
        private string streamResolution = "";
        private string streamFrameRate = "";
        private string streamGOPLength = "";
        private string streamRateControl = "";
        private string streamVBRQuality = "";
        private string streamCBRBitRate = "";
        private string streamCVBRMaxBitRate = "";
        private string streamMJPEGQuality = "";
        private bool loadDefaultSettings = true;

        public UsersStreamConfigurationSettings()
        {
            streamNumber = DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM1;

            streamCodec = this.defaultStreamCodec;
            streamResolution = this.defaultStreamResolution;
            streamFrameRate = this.defaultStreamFrameRate;
            streamGOPLength = this.defaultStreamGOPLenght;
            streamRateControl = this.defaultStreamRateControl;
            streamVBRQuality = this.defaultStreamVBRQuality;

            // Hard-Coded Default Values
            streamCBRBitRate = "1000";
            streamCVBRMaxBitRate = "8000";
            streamMJPEGQuality = "50";
        }

        public bool LoadDefaultSettings
        {
            get { return loadDefaultSettings; }
            set { loadDefaultSettings = value; }
        }

        public string  GetDefaultStreamCodec()
        {
            return this.defaultStreamCodec;
        }

        public string GetDefaultStreamResolution()
        {
            return this.defaultStreamResolution;
        }

        public string GetDefaultStreamFrameRate()
        {
            return this.defaultStreamFrameRate;
        }

        public string GetDefaultStreamGOPLength()
        {
            return this.defaultStreamGOPLenght;
        }

        public string GetDefaultStreamRateControl()
        {
            return this.defaultStreamRateControl;
        }

        public string GetDefaultStreamVBRQuality()
        {
            return this.defaultStreamVBRQuality;
        }
        
 
        // PUBLIC PROPERTIES
        public string StreamNumber
        {
            get { return streamNumber; }
            set { streamNumber = value; }
        }

        public string Codec
        {
            get { return streamCodec; }
            set { streamCodec = value; }
        }

        public string Resolution
        {
            get { return streamResolution; }
            set { streamResolution = value; }
        }

        public string FrameRate
        {
            get { return streamFrameRate; }
            set { streamFrameRate = value; }
        }

        public string GOPLength
        {
            get { return streamGOPLength; }
            set { streamGOPLength = value; }
        }

        public string RateControl
        {
            get { return streamRateControl; }
            set { streamRateControl = value; }
        }

        public string VBRQuality
        {
            get { return streamVBRQuality; }
            set { streamVBRQuality = value; }
        }

        public string CBRBitRate
        {
            get { return streamCBRBitRate; }
            set { streamCBRBitRate = value; }
        }

        public string CVBRMaxBitRate
        {
            get { return streamCVBRMaxBitRate; }
            set { streamCVBRMaxBitRate  = value; }
        }

        public string MJPEGQuality
        {
            get { return streamMJPEGQuality; }
            set { streamMJPEGQuality = value; }
        }

    }
}
