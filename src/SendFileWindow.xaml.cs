/*
 * Sends a file to a phone in two stages: the file is first uploaded over FTP into a randomly
 * numbered folder, and when the upload queue reports completion, a mail with a link to that copy
 * goes to the carrier's gateway address built from the phone number. For carriers with an MMS
 * gateway, the mail can also carry the file itself. UploadFile must be set before sending, because
 * it fills the name, extension and size fields and the too-large flag that the send click checks.
 * The carrier, number and attach choice are loaded from application settings and saved back on
 * each send.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using MediaSuite.Core;
using MediaSuite.Internet;
using System.Collections.Generic;
using System.Windows.Controls;
using RingFactory.Properties;

namespace RingFactory
{
    /// <summary>
    /// Interaction logic for SendFileWindow.xaml
    /// </summary>
    public partial class SendFileWindow : Window
    {
        /// <summary>
        /// This is 10 * 1024 * 1024 bytes. UploadFile uses a strict greater-than, so a file of
        /// exactly this size is still allowed.
        /// </summary>
        private const int MAX_FILE_SIZE = 10485760;             // 10MB

		/// <summary>
		/// A dependency property, so changes notify any bindings; the two help buttons switch it
		/// between Visible and Collapsed.
		/// </summary>
		public static readonly DependencyProperty HelpVisibilityProperty = DependencyProperty.Register("HelpVisibility", typeof(Visibility), typeof(SendFileWindow));
        public Visibility HelpVisibility { get { return (Visibility)GetValue(HelpVisibilityProperty); } set { SetValue(HelpVisibilityProperty, value); } }

        protected string m_UploadFile = null;
        /// <summary>
        /// The six-digit folder chosen for the current send. It is kept between the click and the
        /// completion handler because the mail link must name the same folder the file was uploaded
        /// into.
        /// </summary>
        private string m_UploadFolder = "";
        /// <summary>
        /// Null until the first send, which is why the cancel handler checks it; each send replaces
        /// it with a new queue.
        /// </summary>
        private ProgressItemQueue m_UploadQueue = null;
        /// <summary>
        /// Set by the UploadFile setter and checked by the send click, which refuses to start while
        /// it is true.
        /// </summary>
        private bool m_TooLarge = false;

        public SendFileWindow()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            m_CellCarriers.ItemsSource = CellCarrier.GetCarrierList();
            // The carrier is saved as an index into the list, so a saved value keeps its meaning
            // only while the list order stays the same.
            m_CellCarriers.SelectedIndex = Settings.Default.Carrier;

            m_PhoneNumber.Text = Settings.Default.PhoneNumber;
            m_AttachToText.IsChecked = Settings.Default.AttachFile;
        }

		public string UploadFile
        {
            get
            {
                return m_UploadFile;
            }
			
            set
            {
                m_UploadFile = value;
                m_FileName.Text = Path.GetFileNameWithoutExtension(m_UploadFile);
                m_Extension.Text = Path.GetExtension(m_UploadFile);

                // The length is read from disk each time the path is set, so the size shown and
                // the too-large flag match the file at that moment.
                var fi = new FileInfo(m_UploadFile);
                m_FileSize.Text = FileUtil.UpConvertBytes(fi.Length, true);

                // For example, a 12,000,000-byte file exceeds 10,485,760, so the flag is set and
                // the size turns red; a 5,000,000-byte file clears the flag and is shown in black.
                if (fi.Length > MAX_FILE_SIZE)
                {
                    m_TooLarge = true;
                    m_FileSize.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                }
                else
                {
                    m_TooLarge = false;
                    m_FileSize.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                }
            }
        }
	
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // If a send has started, the running upload is stopped before setting DialogResult
            // closes the dialog.
            if (null != m_UploadQueue)
            {
                m_UploadQueue.StopCurrentItem();
            }

            DialogResult = false;
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is reset before each early return, and again once the upload has
            // been queued and started.
            Mouse.OverrideCursor = Cursors.Wait;

            if (!IsValidPhoneNumber())
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show("Please enter a valid 10 digit phone number to send the file too.", "Error");
                return;
            }

            if (m_TooLarge)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show("File to large. Files over 10MB cannot be sent using this method. Please try Bluetooth or Infrared instead.", "Error");
                return;
            }

            // The button stays disabled until the completion handler enables it again, so a second
            // send cannot start through it while one is in progress.
            m_SendButton.IsEnabled = false;
            // The settings are saved before the upload starts, so the choices persist even if the
            // upload or the mail fails later.
            Settings.Default.Carrier = m_CellCarriers.SelectedIndex;
            Settings.Default.PhoneNumber = m_PhoneNumber.Text;
            Settings.Default.AttachFile = m_AttachToText.IsChecked.Value;
            Settings.Default.Save();

            // The handlers are attached before the item starts, so progress updates and the
            // completion event reach this window.
            m_UploadQueue = new ProgressItemQueue();
            m_UploadQueue.ProgressQueueCompleted += new ProgressQueueCompletedEventHandler(UploadQueue_ProgressQueueCompleted);
            m_UploadQueue.UpdateDisplay += new EventHandler(UploadQueue_UpdateDisplay);

            // First lets try to upload the file
            FTPUploadProgressItem uploadItem = new FTPUploadProgressItem();
            Random rd = new Random();
            // The upper bound of Random.Next is exclusive, so the folder name is a number from
            // 100000 to 999998, such as 482913.
            m_UploadFolder = rd.Next(100000, 999999).ToString();
            uploadItem.UserName = "<FTP_USERNAME>";
            uploadItem.Password = "<FTP_PASSWORD>";
            uploadItem.HostName = "www.ringhost.example";
            uploadItem.InputPath = m_UploadFile;
            uploadItem.BasePath = "";
            uploadItem.CreatePath = m_UploadFolder;
            // The remote name is the displayed base name with spaces and square and round brackets
            // removed, plus the extension. For example, "My Tone (1)" with ".mp3" becomes
            // "MyTone1.mp3"; the mail body rebuilds the same name in the same way.
            uploadItem.OutputFileNameOverride = m_FileName.Text.Replace(" ", "").Replace("[", "").Replace("]", "").Replace("(", "").Replace(")", "") + m_Extension.Text;
            m_UploadQueue.Add(uploadItem);
            m_UploadQueue.StartCurrentItem();
            Mouse.OverrideCursor = null;
        }

        void UploadQueue_UpdateDisplay(object sender, EventArgs e) 
        {
            // Copies the queue's percentage into the progress bar each time the queue asks for a
            // display refresh.
            m_ProgressBar.Value = m_UploadQueue.PercentComplete;
        }

        /// <summary>
        /// The mail stage runs only after an upload that finished with no error message and was not
        /// canceled. The send button is enabled again in every case.
        /// </summary>
        void UploadQueue_ProgressQueueCompleted(object sender, EventArgs e)
        {
            m_ProgressBar.Value = 100;
            if (null != m_UploadQueue.ErrorMessage)
            {
                MessageBox.Show("The file failed to upload: " + m_UploadQueue.ErrorMessage);
            }
            else if (!m_UploadQueue.Canceled)
            {
                // Next we need to send the message.
                var c = m_CellCarriers.SelectedItem as CellCarrier;

                // The recipient is the normalized ten-digit number at the carrier's text domain.
                // When the carrier allows MMS and attaching is checked, the MMS domain is used
                // instead.
                var to = string.Format("{0}@{1}", m_PhoneNumber.Text, c.Domain);

                if (c.AllowMMS && m_AttachToText.IsChecked.GetValueOrDefault(false) == true)
                    to = string.Format("{0}@{1}", m_PhoneNumber.Text, c.MMSDomain);

                // Accept only a mail server certificate that validates, so the credentials reach
                // no other server
                var oldCallback = ServicePointManager.ServerCertificateValidationCallback;

                // ServicePointManager is static, so this callback applies to every connection in
                // the process while it stays in place.
                ServicePointManager.ServerCertificateValidationCallback =
                     delegate(object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };

                try
                {
                    var mm = new MailMessage("ringtone@ringhost.example", to);
                    mm.Subject = "Ringtone";
                    // The link is built from the same folder and cleaned file name used for the
                    // upload, so it points at the uploaded copy.
                    mm.Body = "\r\n" + string.Format("http://ringhost.example/ringstorage/{0}/{1}", m_UploadFolder, m_FileName.Text.Replace(" ", "").Replace("[", "").Replace("]", "").Replace("(", "").Replace(")", "") + m_Extension.Text);

                    // For now we dont check if the MMS server supports the file, but if we say so we attach it...
                    if (c.AllowMMS && m_AttachToText.IsChecked.GetValueOrDefault(false) == true)
                        mm.Attachments.Add(new Attachment(m_UploadFile, GetMimeType(Path.GetExtension(m_UploadFile))));

                    // SMTP Information
                    var client = new SmtpClient("mail.ringhost.example", 587);
                    client.UseDefaultCredentials = false;
                    client.Credentials = new System.Net.NetworkCredential("ringtone@ringhost.example", "<SMTP_PASSWORD>");
                    client.EnableSsl = true;
                    // Send blocks until the server accepts or refuses the message. Any failure
                    // goes to the catch block, which logs it, shows the message and leaves the
                    // dialog open; the callback is restored on both paths.
                    client.Send(mm);

                    MessageBoxEx.Show("File sent successfully.", "- Ringfactory - ");
                    // Setting DialogResult to true closes the dialog and reports success to
                    // whoever opened it.
                    DialogResult = true;
                }
                catch (Exception ex)
                {
                    Logger.WriteLine("Failed to send file");
                    Logger.WriteLine(ex);
                    MessageBox.Show("The file failed to send: " + ex.Message, "Error");
                }

                // Restore original certificate callback
                ServicePointManager.ServerCertificateValidationCallback = oldCallback;
            }

            m_SendButton.IsEnabled = true;
        }

        /// <summary>
        /// Looks up the extension's key under the classes root of the registry and returns its
        /// Content Type value. It returns "application/unknown" when the extension is empty, has no
        /// key, or the key has no such value.
        /// </summary>
        public virtual string GetMimeType(string ext)
        {
            string strMimeType = "application/unknown";
            if (string.IsNullOrEmpty(ext))
                return strMimeType;
            // Accepts an extension with or without the dot; for example, "mp3" becomes ".mp3" to
            // match the key names.
            if (ext[0] != '.')
                ext = string.Format(".{0}", ext);

            var regKey = Registry.ClassesRoot.OpenSubKey(ext);
            if (null != regKey && null != regKey.GetValue("Content Type"))
                strMimeType = regKey.GetValue("Content Type").ToString();
            
            return strMimeType;
        }

        /// <summary>
        /// Strips brackets, spaces, dashes and dots, drops a single leading 1, then requires
        /// exactly ten characters. For example, "1 (555) 123-4567" becomes "5551234567". On success
        /// the text box is rewritten to that form, which the recipient address later uses.
        /// </summary>
        private bool IsValidPhoneNumber()
        {
            if (string.IsNullOrEmpty(m_PhoneNumber.Text))
                return false;

            var phone = m_PhoneNumber.Text.Replace("(", "").Replace(")", "").Replace(" ", "").Replace("-", "").Replace(".", "").Trim();

            // Handle 1 + 10 digit numbers
            if (phone.StartsWith("1"))
                phone = phone.Substring(1);

            if (phone.Length != 10)
                return false;

            long i;
            // The parse rejects letters, so a ten-character entry such as "abc4567890" fails here.
            if (long.TryParse(phone, out i))
            {
                m_PhoneNumber.Text = phone;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The two help buttons mirror each other: showing help disables the show button, and
        /// closing help enables it again and collapses the panel.
        /// </summary>
        private void CloseHelpButton_Click(object sender, RoutedEventArgs e)
        {
            m_ShowHelpButton.IsEnabled = true;
            HelpVisibility = Visibility.Collapsed;
        }

        private void ShowHelpButton_Click(object sender, RoutedEventArgs e)
        {
            m_ShowHelpButton.IsEnabled = false;
            HelpVisibility = Visibility.Visible;
        }

        private void SupportButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands the support link to the shell, which opens it in the default handler for web
            // links.
            System.Diagnostics.Process.Start("http://support.example/index.php?_m=knowledgebase&_a=view&parentcategoryid=14&pcid=0&nav=0");
        }
    }

    /// <summary>
    /// A carrier's display name, its text gateway domain and an optional MMS gateway domain.
    /// ToString returns the name, so a list without an item template shows the name.
    /// </summary>
    class CellCarrier
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string MMSDomain { get; set; }
        public bool AllowMMS { get; set; }

        /// <summary>
        /// The two-argument form marks the carrier as text-only with an empty MMS domain; the
        /// three-argument form turns MMS on.
        /// </summary>
        public CellCarrier(string name, string domain)
        {
            Name = name;
            Domain = domain;
            this.AllowMMS = false;
            this.MMSDomain = "";
        }

        public CellCarrier(string name, string domain, string mmsdomain)
        {
            Name = name;
            Domain = domain;
            MMSDomain = mmsdomain;
            this.AllowMMS = true;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Builds a new array on each call. The order must stay fixed, because the saved carrier
        /// setting is an index into this list.
        /// </summary>
        public static CellCarrier[] GetCarrierList()
        {
            var carriers = new CellCarrier[] {
		        new CellCarrier("3 River Wireless", "sms.3rivers.net"),
		        new CellCarrier("ACS Wireless", "paging.acswireless.com"),
		        new CellCarrier("Advantage Communications", "advantagepaging.com"),
		        new CellCarrier("Alltel", "message.alltel.com", "mms.alltelwireless.com"),
		        new CellCarrier("AT&T", "txt.att.net", "mms.att.net"),
		        new CellCarrier("AT&T Free2Go", "txt.att.net", "mms.att.net"),
		        new CellCarrier("AT&T PCS", "txt.att.net", "mms.att.net"),
		        new CellCarrier("AT&T Pocketnet PCS", "txt.att.net", "mms.att.net"),
		        new CellCarrier("Beepwear", "beepwear.net"),
		        new CellCarrier("Bell Canada", "txt.bellmobility.ca"),
		        new CellCarrier("Bell Mobility (Canada)", "txt.bell.ca"),
		        new CellCarrier("Blue Sky Frog", "blueskyfrog.com"),
		        new CellCarrier("Bluegrass Cellular", "sms.bluecell.com", "mms.myblueworks.com"),
		        new CellCarrier("Boost", "myboostmobile.com"),
		        new CellCarrier("BPL mobile", "bplmobile.com"),
		        new CellCarrier("Cellular South", "csouth1.com"),
		        new CellCarrier("Central Vermont Communications", "cvcpaging.com"),
		        new CellCarrier("CenturyTel", "messaging.centurytel.net"),
		        new CellCarrier("Cincinnati Bell Wireless", "gocbw.com"),
		        new CellCarrier("Clearnet", "msg.clearnet.com"),
		        new CellCarrier("Cleartalk Wireless", "sms.cleartalk.us"),
		        new CellCarrier("Cook Paging", "cookmail.com"),
		        new CellCarrier("Corr Wireless Communications", "corrwireless.net"),
		        new CellCarrier("Cricket", "sms.mycricket.com", "mms.mycricket.com"),
		        new CellCarrier("Digi-Page / Page Kansas", "page.hit.net"),
		        new CellCarrier("Element Mobile", "SMS.elementmobile.net"),
		        new CellCarrier("Fido", "fido.ca"),
		        new CellCarrier("Gabriel Wireless", "epage.gabrielwireless.com"),
		        new CellCarrier("Idea Cellular", "ideacellular.net"),
		        new CellCarrier("Illinois Valley Cellular", "ivctext.com"),
		        new CellCarrier("Inland Cellular Telephone", "inlandlink.com"),
		        new CellCarrier("Kajeet", "mobile.kajeet.net"),
		        new CellCarrier("Koodo Mobile", "msg.telus.com"),
		        new CellCarrier("Manitoba Telecom Systems", "text.mtsmobility.com"),
		        new CellCarrier("Metro PCS", "mymetropcs.com"),
		        new CellCarrier("Microcell", "fido.ca"),
		        new CellCarrier("Midwest Wireless", "clearlydigital.com"),
		        new CellCarrier("Mobilecomm", "mobilecomm.net"),
		        new CellCarrier("Mobilfone", "page.mobilfone.com"),
		        new CellCarrier("MTS Mobility", "text.mtsmobility.com"),
		        new CellCarrier("Ntelos", "pcs.ntelos.com"),
		        new CellCarrier("PagePlus Cellular", "vtext.com", "mypixmessages.com"),
                new CellCarrier("President's Choice", "txt.bell.ca"),
		        new CellCarrier("Primeco", "email.uscc.net"),
		        new CellCarrier("Pocket Wireless", "sms.pocket.com"),
		        new CellCarrier("Public Service Cellular", "sms.pscel.com"),
		        new CellCarrier("Qualcomm", "namepager.qualcomm.com"),
		        new CellCarrier("Qwest", "qwestmp.com"),
		        new CellCarrier("Rogers Canada", "pcs.rogers.com"),
		        new CellCarrier("Simple Freedom", "text.simplefreedom.net"),
		        new CellCarrier("Solo Mobile", "txt.bell.ca"),
		        new CellCarrier("Southern LINC", "page.southernlinc.com"),
		        new CellCarrier("Sprint", "messaging.sprintpcs.com", "pm.sprint.com"),
		        new CellCarrier("Straight Talk", "vtext.com", "mypixmessages.com"),
		        new CellCarrier("Surewest Communicaitons", "mobile.surewest.com"),
		        new CellCarrier("T-Mobile", "tmomail.net", "tmomail.net"),
		        new CellCarrier("Teletouch", "pageme.teletouch.com"),
		        new CellCarrier("Telus", "msg.telus.com"),
		        new CellCarrier("Unicel", "utext.com"),
		        new CellCarrier("US Cellular", "smtp.uscc.net", "mms.uscc.net"),
		        new CellCarrier("Verizon", "vtext.com", "vzwpix.com"),
		        new CellCarrier("Virgin Mobile", "vmobl.com", "vmpix.com"),
                new CellCarrier("Virgin Mobile Canada", "vmobile.ca"),
		        new CellCarrier("West Central Wireless", "sms.wcc.net")
            };

            return carriers;
        }
    }
}
