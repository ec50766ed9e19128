/*
 * Supplies the release ZIP for installation, either a file the user already has or one downloaded
 * beside the install destination. Open returns an existing ZIP untouched. Otherwise it resolves
 * the destination, requires enough free space, and downloads into a file named from the first 12
 * characters of Core.ShortHash(target) plus ".wk.zip". Download follows redirects by hand and
 * hashes while streaming. It returns an instance that owns the file, so Dispose deletes only
 * downloaded ZIPs.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

internal sealed class PackageSource : IDisposable {
  private bool downloaded;
  internal string FileName { get; private set; }
  internal static PackageSource Open(string zip, string target, bool de, Action<int,string> update, CancellationToken token) {
    if(File.Exists(zip))return new PackageSource{FileName=zip};
    target=Core.Destination(target,de); string home=Path.GetDirectoryName(target); Directory.CreateDirectory(home);
    var spec=new DownloadSpec{Url=SetupWindow.DownloadUrl,Hash="eebedf626ba5a337eb1c45b514e8a7220c36b5aa648b89185d548b8fb9d66f13",Bytes=3798074490L};
    Core.RequireFree(new DriveInfo(Path.GetPathRoot(home)).AvailableFreeSpace,spec.Bytes,de);
    return Download(spec,Path.Combine(home,Core.ShortHash(target).Substring(0,12)+".wk.zip"),de,update,token);
  }
  internal static PackageSource Download(DownloadSpec spec, string file, bool de, Action<int,string> update, CancellationToken token) {
    Func<string,string,string> T=(en,ger)=>de?ger:en; Uri url=new Uri(spec.Url);
    try {
      for(int hop=0;;hop++) using(var reply=Get(url)) {
        // Up to five redirects are followed, each Location resolved against the current URL so
        // relative targets work. A sixth 3xx falls through to the error below.
        if(reply.Status>=300&&reply.Status<400&&reply.Location!=null&&hop<5){ url=new Uri(url,reply.Location); continue; }
        if(reply.Status!=200||(reply.ContentType??"").StartsWith("text/html",StringComparison.OrdinalIgnoreCase)||reply.Length!=spec.Bytes)
          throw new IOException(T("Dropbox did not send the release ZIP. Try again later or download the ZIP yourself and select it.","Dropbox hat die Alpha-ZIP nicht geliefert. Bitte später erneut versuchen oder die ZIP selbst herunterladen und auswählen.")+" (HTTP "+reply.Status+")");
        using(var output=new FileStream(file,FileMode.Create,FileAccess.Write,FileShare.None,1048576))using(var sha=SHA256.Create()) {
          byte[] buffer=new byte[1048576]; long done=0; int n; string msg=T("Downloading the release ZIP","Lade die Alpha-ZIP herunter");
          // Progress is bytes done over the expected total. For example, 1,899,037,245 of
          // 3,798,074,490 bytes reports 50.
          while((n=reply.Body.Read(buffer,0,buffer.Length))>0){ token.ThrowIfCancellationRequested(); output.Write(buffer,0,n); sha.TransformBlock(buffer,0,n,null,0); done+=n; update((int)(done*100/spec.Bytes),msg); }
          sha.TransformFinalBlock(buffer,0,0);
          if(done!=spec.Bytes||Core.Hex(sha.Hash)!=spec.Hash)throw new InvalidDataException(T("The downloaded ZIP is damaged. Please try again.","Die heruntergeladene ZIP ist beschädigt. Bitte erneut versuchen."));
        }
        return new PackageSource{FileName=file,downloaded=true};
      }
    } catch { File.Delete(file); throw; }
  }
  private static DownloadReply Get(Uri url) {
    var request=(HttpWebRequest)WebRequest.Create(url); request.AllowAutoRedirect=false; HttpWebResponse response;
    // Non-success statuses arrive as a WebException carrying the response. It is unwrapped so the
    // caller sees the status instead of an exception.
    try { response=(HttpWebResponse)request.GetResponse(); } catch(WebException e) when(e.Response!=null) { response=(HttpWebResponse)e.Response; }
    return new DownloadReply{Status=(int)response.StatusCode,Location=response.Headers["Location"],ContentType=response.ContentType,Length=response.ContentLength,Body=response.GetResponseStream(),Close=response.Close};
  }
  public void Dispose() { if(downloaded)File.Delete(FileName); }
}
