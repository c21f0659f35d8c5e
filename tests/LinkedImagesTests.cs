/*
 * Tests loading images that cards link by web address into local storage, and unloading them
 * again. The server is a small HTTP listener that the constructor starts on a free loopback port
 * and serves from a background thread. MakeCards builds cards whose image addresses point at it.
 * StoredPictures returns the text of every stored picture file, sorted, so tests compare contents
 * rather than file names. Dispose closes the listener, which ends the serving thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace UnderGradFlash.Tests
{
    public class LinkedImagesTests : ProgramTest, IDisposable
    {
        readonly HttpListener server = new HttpListener();
        readonly string address;

        /// <summary>
        /// Serves "picture NAME" for a.png and b.png on 127.0.0.1; any other name is not found.
        /// </summary>
        public LinkedImagesTests()
        {
            // Port 0 lets the system pick a free port; the probe is stopped so the HTTP listener
            // can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            server.Prefixes.Add(address);
            server.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            // Loops until GetContext throws, as it does once the listener is stopped or closed.
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = server.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Trimming slashes turns "/a.png" into "a.png"; a nested path keeps its inner
                // slash and so gets 404.
                var name = context.Request.Url.AbsolutePath.Trim('/');
                if (name == "a.png" || name == "b.png")
                {
                    var body = Encoding.ASCII.GetBytes("picture " + name);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                    context.Response.StatusCode = 404;
                // Closing sends the response, both the body and the 404.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            server.Close();
        }

        /// <summary>
        /// A new group and set with one card per image address, inserted from the website prompt.
        /// </summary>
        void MakeCards(params string[] names)
        {
            Run("click BtnNew", "click AssetBrowserMenuNewGroup", "click BtnNew", "click AssetBrowserMenuNewSet",
                "click AssetBrowserNewSetName", "click AssetBrowserNewSetName");
            // Each card is added, then given an image through the website option, with the server
            // address and name typed into the prompt.
            foreach (var name in names)
                Run("click BtnAddCard", "click BtnInsertImage", "click Add Photo From Website", "type TxtBox " + address + name, "click OKButton");
        }

        string[] StoredPictures()
        {
            var storage = Storage.MainStorage;
            // Sorting by content makes the result independent of the stored file names.
            return storage.GetFileNames(Global.PicturesFolder).Select(f =>
            {
                using (var reader = new StreamReader(storage.OpenFileForReading(Path.Combine(Global.PicturesFolder, f))))
                    return reader.ReadToEnd();
            }).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void LoadStoresLinkedImagesAndUnloadRemovesThem()
        {
            // The local picture goes under the data folder that ProgramTest sets XDG_DATA_HOME to.
            var local = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "local.png");
            File.WriteAllText(local, "local picture");
            MakeCards("a.png", "b.png", "missing.png");
            Run("click BtnAddCard", "click BtnInsertImage", "file " + local, "click Add Photo From Local PC", "click BtnSave");
            Run("click BtnShowSettings", "click btnLoadLinkedImages");
            // missing.png gets 404, so one of three linked downloads fails; the local picture is
            // stored as well but is not linked.
            Assert.Contains("1 of 3 downloads failed", Screen());
            Assert.Equal(new[] { "local picture", "picture a.png", "picture b.png" }, StoredPictures());
            Run("click OKButton", "click BtnShowSettings");
            var screen = Screen();
            Assert.Contains("LinkedImagesLoaded \"2\"", screen);
            Assert.Contains("LinkedImagesTotal \"3\"", screen);

            // With the server stopped, the cards can only show their images from the stored
            // streams.
            server.Stop();
            Start();
            Run("click CancelButton", "click AssetBrowserNewSetName", "click AssetBrowserNewSetName");
            foreach (var card in new[] { "0", "1" })
            {
                Run("select ListBoxCardThumbnails " + card);
                screen = Screen();
                Assert.Contains("Image source (stream)", screen);
                Assert.DoesNotContain(address, screen);
            }

            Run("click BtnShowSettings", "click btnUnloadLinkedImages");
            // Only the two downloaded pictures are deleted; the local one stays.
            Assert.Contains("Deleted: 2 of 2", Screen());
            Assert.Equal(new[] { "local picture" }, StoredPictures());
        }

        [Fact]
        public void StartOffersToLoadUnloadedImagesWhileCheckIsOn()
        {
            MakeCards("a.png");
            // Loading then unloading leaves the linked image unloaded, which the next start offers
            // to load.
            Run("click BtnSave", "click BtnShowSettings", "click btnLoadLinkedImages", "click OKButton");
            Run("click BtnShowSettings", "click btnUnloadLinkedImages", "click OKButton");
            Start();
            Assert.Contains("[window opened] LinkedImagesCheck", Output.ToString());
            Run("click YesButton");
            Assert.Equal(new[] { "picture a.png" }, StoredPictures());
            Start();
            // Yes loaded the image, so nothing is left to load and the next start does not ask.
            Assert.DoesNotContain("LinkedImagesCheck", Output.ToString());

            Run("click BtnShowSettings", "click btnUnloadLinkedImages");
            Start();
            // Ticking the box and answering No turns the check off, so later starts do not ask
            // even with the image unloaded.
            Run("click chkCheckLinkedImages", "click NoButton");
            Start();
            Assert.DoesNotContain("LinkedImagesCheck", Output.ToString());
        }
    }
}
