/*
 * Finds the active release folder from marker files beside the launcher, then starts either the
 * desktop app or, when the launcher's own name ends in "Bridge", a Node server whose standard
 * streams it relays. Main passes the data root and a sibling "desktop-v2" profile path to the
 * child through environment variables. Errors go to stderr in bridge mode and to a message box
 * otherwise, returning 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

public class Launcher {
 static string Root=AppDomain.CurrentDomain.BaseDirectory;
 /// <summary>
 /// Refuses to run while installing.json exists. The id must match 3.x.y-w4.z, and the resolved
 /// path must stay under releases plus a separator.
 /// </summary>
 static string Active() {
  if(File.Exists(Path.Combine(Root,"installing.json"))) throw new Exception("Trwa instalacja lub odzyskiwanie instalacji. Uruchom ponownie instalator.");
  string id=File.ReadAllText(Path.Combine(Root,"active.txt")).Trim();
  if(!Regex.IsMatch(id,@"^3\.\d+\.\d+-w4\.\d+$")) throw new Exception("Nieprawidłowy identyfikator wydania.");
  string dir=Path.GetFullPath(Path.Combine(Root,"releases",id));
  string releases=Path.GetFullPath(Path.Combine(Root,"releases"));
  if(!dir.StartsWith(releases+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase)) throw new Exception("Nieprawidłowy katalog wydania.");
  return dir;
 }
 /// <summary>
 /// Returns the normalized URI for an http or https link with a host and no user info, or null.
 /// Quotes, newlines and NUL are rejected first, so the result can be quoted on a command line.
 /// </summary>
 public static string UrlArgument(string value){
  if(value==null || value.Length>8192 || value.IndexOfAny(new char[]{'\r','\n','\0','"'})>=0) return null;
  Uri link; if(!Uri.TryCreate(value,UriKind.Absolute,out link) || (link.Scheme!="http" && link.Scheme!="https") || string.IsNullOrEmpty(link.Host) || !string.IsNullOrEmpty(link.UserInfo)) return null;
  return link.AbsoluteUri;
 }
 /// <summary>
 /// Copies in 8192-byte chunks and flushes each chunk so the peer sees data at once. Any error
 /// silently ends the copy.
 /// </summary>
 static void Pump(Stream from,Stream to,bool close){
  try{ var b=new byte[8192]; int n; while((n=from.Read(b,0,b.Length))>0){ to.Write(b,0,n); to.Flush(); } }catch{}finally{ if(close) try{to.Close();}catch{} }
 }
 [STAThread] static int Main(string[] args) {
  try {
   string active=Active();
   string data=File.ReadAllText(Path.Combine(Root,"data-root.txt")).Trim();
   if(!Path.IsPathRooted(data) || data.IndexOfAny(new char[]{'\r','\n'})>=0) throw new Exception("Nieprawidłowy magazyn danych.");
   var info=new ProcessStartInfo();
   info.WorkingDirectory=active; info.UseShellExecute=false;
   info.EnvironmentVariables["BRINETEC_OPERATIONS_DATA"]=data;
   info.EnvironmentVariables["OPERATIONS_DESKTOP_PROFILE"]=Path.Combine(Path.GetDirectoryName(data),"desktop-v2");
   string port=Environment.GetEnvironmentVariable("BRINETEC_OPERATIONS_PANEL_PORT") ?? "4877";
   int parsed; if(!int.TryParse(port,out parsed) || parsed<1024 || parsed>65535) throw new Exception("Nieprawidłowy port.");
   bool bridge=Path.GetFileNameWithoutExtension(Application.ExecutablePath).EndsWith("Bridge");
   if(bridge){
    info.FileName=Path.Combine(active,"app","runtimes","node","node.exe");
    info.Arguments="\""+Path.Combine(active,"app","packages","mcp-bridge","server.mjs")+"\" --port "+port;
    info.CreateNoWindow=true; info.RedirectStandardInput=true; info.RedirectStandardOutput=true; info.RedirectStandardError=true;
    using(var p=Process.Start(info)){
     // Only this relay closes its target, so the child sees end of input.
     new Thread(delegate(){ Pump(Console.OpenStandardInput(),p.StandardInput.BaseStream,true); }){IsBackground=true}.Start();
     var o=new Thread(delegate(){ Pump(p.StandardOutput.BaseStream,Console.OpenStandardOutput(),false); });
     var e=new Thread(delegate(){ Pump(p.StandardError.BaseStream,Console.OpenStandardError(),false); });
     // Joining the output threads after exit lets buffered output finish before the exit code is
     // returned.
     o.IsBackground=true; e.IsBackground=true; o.Start(); e.Start(); p.WaitForExit(); o.Join(); e.Join(); return p.ExitCode;
    }
   }
   info.FileName=Path.Combine(active,"Brinetec Operations.exe");
   var parts=new List<string>();
   // An argument that is not the check flag, a valid URL or an existing rooted file aborts the
   // launch.
   foreach(string a in args) {
    if (a=="--installed-check") parts.Add(a);
    else if(UrlArgument(a)!=null) parts.Add("\""+UrlArgument(a)+"\"");
    else if(Path.IsPathRooted(a) && File.Exists(a)) parts.Add("\""+a.Replace("\"","\\\"")+"\"");
    else throw new Exception("Wskaż istniejący plik do otwarcia.");
   }
   info.Arguments=string.Join(" ",parts.ToArray());
   Process.Start(info);
   return 0;
  } catch(Exception ex) {
   if(Path.GetFileNameWithoutExtension(Application.ExecutablePath).EndsWith("Bridge")) Console.Error.WriteLine(ex.Message);
   else MessageBox.Show(ex.Message,"Brinetec Operations",MessageBoxButtons.OK,MessageBoxIcon.Error);
   return 1;
  }
 }
}
