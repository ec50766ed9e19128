/*
 * Tests PackageSource against a local file and a small loopback HttpListener server, covering
 * redirects, progress, content-type refusal and which case deletes the file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public sealed class PackageSourceTests {
  [Fact] public void LocalZipComesBackAndSurvivesDispose() {
    string zip=Path.GetTempFileName();
    // An existing ZIP is returned as is and survives Dispose, since the instance does not own it.
    try { using(var package=PackageSource.Open(zip,Path.Combine(Path.GetTempPath(),Path.GetRandomFileName()),false,(p,m)=>{},CancellationToken.None)) Assert.Equal(zip,package.FileName);
      Assert.True(File.Exists(zip)); }
    finally { File.Delete(zip); }
  }
  // Serves one request at a time on 127.0.0.1: /release redirects to /files/release.zip, which answers with the given type and bytes.
  private static string Serve(HttpListener listener, string type, byte[] body) {
    // Binding port 0 lets the system pick a free port, which is released and then given to the
    // listener.
    var free=new TcpListener(IPAddress.Loopback,0); free.Start(); int port=((IPEndPoint)free.LocalEndpoint).Port; free.Stop();
    string root="http://127.0.0.1:"+port+"/"; listener.Prefixes.Add(root); listener.Start();
    // GetContext throws once the listener is disposed, which ends the loop.
    Task.Run(delegate { while(listener.IsListening) { HttpListenerContext c; try { c=listener.GetContext(); } catch(HttpListenerException) { return; }
      if(c.Request.Url.AbsolutePath=="/release") { c.Response.StatusCode=302; c.Response.RedirectLocation="files/release.zip"; }
      else { c.Response.ContentType=type; c.Response.ContentLength64=body.Length; c.Response.OutputStream.Write(body,0,body.Length); }
      c.Response.Close(); } });
    return root+"release";
  }
  [Fact] public void DownloadFollowsTheRedirectAndDisposeDeletesIt() {
    // Seed 7 gives the same body on every run. Size and hash come from it, so every check in
    // Download passes.
    byte[] body=new byte[300000]; new Random(7).NextBytes(body); string file=Path.Combine(Path.GetTempPath(),Path.GetRandomFileName()); int percent=0;
    using(var listener=new HttpListener()) {
      var spec=new DownloadSpec{Url=Serve(listener,"application/zip",body),Bytes=body.Length,Hash=Core.Hex(SHA256.Create().ComputeHash(body))};
      // The last progress report must be 100 once all bytes have arrived.
      using(var package=PackageSource.Download(spec,file,false,(p,m)=>percent=p,CancellationToken.None)) { Assert.Equal(body,File.ReadAllBytes(package.FileName)); Assert.Equal(100,percent); }
      Assert.False(File.Exists(file));
    }
  }
  [Fact] public void HtmlAnswerIsRefusedAndLeavesNoFile() {
    byte[] body=System.Text.Encoding.UTF8.GetBytes("<html>Sign in</html>"); string file=Path.Combine(Path.GetTempPath(),Path.GetRandomFileName());
    using(var listener=new HttpListener()) {
      var spec=new DownloadSpec{Url=Serve(listener,"text/html; charset=utf-8",body),Bytes=body.Length,Hash=Core.Hex(SHA256.Create().ComputeHash(body))};
      // Size and hash match, yet the text/html type alone is refused, with the German message
      // because de is true.
      Assert.Contains("Dropbox hat",Assert.Throws<IOException>(()=>PackageSource.Download(spec,file,true,(p,m)=>{},CancellationToken.None)).Message);
      Assert.False(File.Exists(file));
    }
  }
}
