namespace NaverKin
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Windows.Forms;

    public class UpdateCheck : Form
    {
        private Stopwatch sw = new Stopwatch();

        // 버전
        private string Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        // DOWNLOAD용 웹클라
        private WebClient webclient;

        // 실행 경로
        private string App_Path = Assembly.GetExecutingAssembly().Location;

        private IContainer components;
        private ProgressBar Progress_Download;
        private Label lb_Speed;
        private Label lb_Percent;
        private Label lb_Downloaded;

        /// <summary>
        /// 생성자입니다.
        /// </summary>
        public UpdateCheck()
        {
            // The controls must exist before the download starts, because progress events write to
            // them.
            this.InitializeComponent();
            this.DownloadFile(
                ConfigurationManager.AppSettings["UpdateUrl"],
                @"C:\LantanixTemp/NaverKinUpdater.exe");
        }

        /// <summary>
        /// 파일 다운로드
        /// </summary>
        /// <param name="URLAddress">URL 어드레스</param>
        /// <param name="Location">로컬위치</param>
        public void DownloadFile(string URLAddress, string Location)
        {
            using (this.webclient = new WebClient())
            {
                // 이벤트 핸들러
                this.webclient.DownloadFileCompleted += new AsyncCompletedEventHandler(this.Completed);
                this.webclient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.ProgressChanged);
                Uri URL = URLAddress.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                    || URLAddress.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                    ? new Uri(URLAddress)
                    : new Uri("http://" + URLAddress);

                // 저장 폴더 생성
                Directory.CreateDirectory(Path.GetDirectoryName(Location));

                // 다운로드 시작
                this.sw.Start();

                try
                {
                    // The save path is passed as the user state so that Completed can find and
                    // delete the partial file from e.UserState.
                    this.webclient.DownloadFileAsync(URL, Location, Location);
                }

                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Speed is averaged over the whole download, from the stopwatch start. For example,
        /// 3,145,728 bytes after 2 s is 1536 KB/s, which is above 1024, so it shows as "1.50 MB/s".
        /// </summary>
        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // 속도 문자열
            string TimeSpeed;

            // 다운로드 속도
            if (((e.BytesReceived / 1024.0) / this.sw.Elapsed.TotalSeconds) > 1024)
            {
                TimeSpeed = string.Format("{0} MB/s", ((e.BytesReceived / 1024.0) / 1024.0 / this.sw.Elapsed.TotalSeconds).ToString("0.00"));
            }
            else
            {
                TimeSpeed = string.Format("{0} KB/s", ((e.BytesReceived / 1024.0) / this.sw.Elapsed.TotalSeconds).ToString("0.00"));
            }

            this.lb_Speed.Text = TimeSpeed;

            // 상태바 퍼센트
            this.Progress_Download.Value = e.ProgressPercentage;

            this.lb_Percent.Text = e.ProgressPercentage.ToString() + "%";

            // WebClient reports a total of -1 when the server sends no length, so the total shown
            // is then not a real size.
            this.lb_Downloaded.Text = string.Format(
                "{0} MB / {1} MB",
                ((e.BytesReceived / 1024.0) / 1024.0).ToString("0.00"),
                ((e.TotalBytesToReceive / 1024.0) / 1024.0).ToString("0.00"));
        }

        private void Completed(object sender, AsyncCompletedEventArgs e)
        {
            this.sw.Reset();

            // 실패하거나 취소되면 받다 만 파일을 지우고 실패로 닫음
            if (e.Error != null || e.Cancelled)
            {
                File.Delete((string)e.UserState);
                // Abort is set only on error or cancel. A successful download closes without
                // setting it.
                this.DialogResult = DialogResult.Abort;
            }

            this.Close();
        }

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드
        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다.
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마세요.
        /// </summary>
        private void InitializeComponent()
        {
            this.Progress_Download = new System.Windows.Forms.ProgressBar();
            this.lb_Speed = new System.Windows.Forms.Label();
            this.lb_Percent = new System.Windows.Forms.Label();
            this.lb_Downloaded = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Progress_Download
            // 
            this.Progress_Download.Location = new System.Drawing.Point(13, 13);
            this.Progress_Download.Name = "Progress_Download";
            this.Progress_Download.Size = new System.Drawing.Size(290, 28);
            this.Progress_Download.Step = 1;
            this.Progress_Download.TabIndex = 0;
            // 
            // lb_Speed
            // 
            this.lb_Speed.AutoSize = true;
            this.lb_Speed.Location = new System.Drawing.Point(13, 48);
            this.lb_Speed.Name = "lb_Speed";
            this.lb_Speed.Size = new System.Drawing.Size(57, 12);
            this.lb_Speed.TabIndex = 1;
            this.lb_Speed.Text = "lb_Speed";
            // 
            // lb_Percent
            // 
            this.lb_Percent.AutoSize = true;
            this.lb_Percent.Location = new System.Drawing.Point(13, 64);
            this.lb_Percent.Name = "lb_Percent";
            this.lb_Percent.Size = new System.Drawing.Size(64, 12);
            this.lb_Percent.TabIndex = 2;
            this.lb_Percent.Text = "lb_Percent";
            // 
            // lb_Downloaded
            // 
            this.lb_Downloaded.AutoSize = true;
            this.lb_Downloaded.Location = new System.Drawing.Point(13, 80);
            this.lb_Downloaded.Name = "lb_Downloaded";
            this.lb_Downloaded.Size = new System.Drawing.Size(91, 12);
            this.lb_Downloaded.TabIndex = 3;
            this.lb_Downloaded.Text = "lb_Downloaded";
            // 
            // UpdateCheck
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(315, 102);
            this.Controls.Add(this.lb_Downloaded);
            this.Controls.Add(this.lb_Percent);
            this.Controls.Add(this.lb_Speed);
            this.Controls.Add(this.Progress_Download);
            this.Name = "UpdateCheck";
            this.Text = "UpdateCheck";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
