namespace NaverKin.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Xunit;

    public class UpdateCheckTests
    {
        // 코드가 정한 저장 경로 (Mono에서는 실행 폴더 아래의 폴더 이름)
        private const string SavePath = @"C:\LantanixTemp/NaverKinUpdater.exe";

        private static readonly BlockingCollection<Action> UiThread = StartUiThread();

        [Fact]
        public void DownloadsUpdaterShowsProgressAndClosesItself()
        {
            byte[] updater = new byte[512 * 1024];
            new Random(1).NextBytes(updater);
            if (Directory.Exists(Path.GetDirectoryName(SavePath)))
            {
                Directory.Delete(Path.GetDirectoryName(SavePath), true);
            }

            string percent = null;
            string downloaded = null;
            using (this.Serve(200, updater))
            {
                Assert.True(this.RunWindow((sender, e) =>
                {
                    percent = ((Form)sender).Controls["lb_Percent"].Text;
                    downloaded = ((Form)sender).Controls["lb_Downloaded"].Text;
                }));
            }

            Assert.Equal(updater, File.ReadAllBytes(SavePath));
            Assert.Equal("100%", percent);
            Assert.Equal("0.50 MB / 0.50 MB", downloaded);
        }

        [Fact]
        public void ClosesAsFailedWithoutFileWhenServerAnswersNotFound()
        {
            DialogResult result = DialogResult.None;
            using (this.Serve(404, new byte[0]))
            {
                Assert.True(this.RunWindow((sender, e) => result = ((Form)sender).DialogResult));
            }

            Assert.Equal(DialogResult.Abort, result);
            Assert.False(File.Exists(SavePath));
        }

        [Fact]
        public void KeepsHttpsAddressAsItIs()
        {
            // 첫 바이트를 읽고 끊는 서버: TLS 로 오면 0x16 (핸드셰이크)
            TcpListener listener = new TcpListener(IPAddress.Loopback, 18081);
            listener.Start();
            Task<int> firstByte = listener.AcceptTcpClientAsync().ContinueWith(accepted =>
            {
                using (TcpClient client = accepted.Result)
                {
                    return client.GetStream().ReadByte();
                }
            });

            // 설정 주소의 다운로드가 끝나 닫힐 때 https 주소로 한 번 더 받음
            bool again = true;
            using (this.Serve(404, new byte[0]))
            {
                Assert.True(this.RunWindow((sender, e) =>
                {
                    if (again)
                    {
                        again = false;
                        e.Cancel = true;
                        ((UpdateCheck)sender).DownloadFile("https://127.0.0.1:18081/NaverKinUpdater.exe", SavePath);
                    }
                }));
            }

            listener.Stop();
            Assert.Equal(TaskStatus.RanToCompletion, firstByte.Status);
            Assert.Equal(0x16, firstByte.Result);
        }

        // 테스트 App.config의 UpdateUrl 에서 한 번 응답하는 서버
        private HttpListener Serve(int status, byte[] body)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18080/");
            listener.Start();
            new Thread(() =>
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }) { IsBackground = true }.Start();
            return listener;
        }

        // 프로그램처럼 창을 띄우고, 창이 스스로 닫혀 Application.Run 이 돌아오면 true
        private bool RunWindow(FormClosingEventHandler closing)
        {
            ManualResetEventSlim returned = new ManualResetEventSlim();
            UiThread.Add(() =>
            {
                UpdateCheck window = new UpdateCheck();
                window.FormClosing += closing;
                Application.Run(window);
                returned.Set();
            });
            return returned.Wait(TimeSpan.FromSeconds(30));
        }

        // Mono 의 WinForms 는 완료 이벤트를 첫 UI 스레드로만 보내므로 모든 창을 한 스레드에서 띄움
        private static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> queue = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                foreach (Action run in queue.GetConsumingEnumerable())
                {
                    run();
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return queue;
        }
    }
}
