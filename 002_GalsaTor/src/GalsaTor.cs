/*
 * A Silverlight page checks whether it is hosted at approved addresses and, if not, takes over the
 * display with a link elsewhere. SIWest.Init hashes every path prefix of the hosting page address
 * and of the package address with HMAC-SHA256. If both sets contain the embedded digest, Init
 * returns null and MainPage does nothing more. Otherwise Init returns a Uri, and MainPage keeps it
 * for its button label and navigation. On load, MainPage derives a 20-byte id and sends it as a
 * hex serial in a GET request.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Net;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Browser;

namespace GalsaTor
{
  public partial class MainPage : UserControl
  {
    public MainPage()
    {
      SIWest hSIWest = new SIWest();
      InitializeComponent();
      hNS = hSIWest.Init(this);
      // Loaded is wired only when Init returned a Uri, so on approved hosting no request is made.
      if(hNS != null) this.Loaded += new RoutedEventHandler(MainPage_Loaded);
    }
    private void MainPage_Loaded(object sender, RoutedEventArgs e)
    {
      byte[] hBytes = new byte[20];
      Stream.Null.Read(hBytes, 0, hBytes.Length);
      byte[] hBytes2 = System.Text.Encoding.UTF8.GetBytes(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:X}", DateTime.Now.Ticks));
      // The salt is the hex tick count, so the id differs on each load; 2048 iterations produce 20
      // bytes, which SerialKey needs in full.
      Rfc2898DeriveBytes hBytes1 = new Rfc2898DeriveBytes(hBytes, hBytes2, 2048);
      hID = hBytes1.GetBytes(20);
      WebClient hClient = new WebClient();
      hClient.OpenReadCompleted += new OpenReadCompletedEventHandler(hClient_OpenReadCompleted);
      hClient.OpenReadAsync(new Uri("http://www.vendor.example/activate/" + this.SerialKey, UriKind.Absolute));
    }
    /// <summary>
    /// Needs hID already set to a byte[] of at least 20 entries; it yields 40 lowercase hex
    /// characters with no separators.
    /// </summary>
    private string SerialKey
    {
      get
      {
        string[] hArray = new string[5];
        hArray[0] = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", ((byte[])hID)[0], ((byte[])hID)[1], ((byte[])hID)[2], ((byte[])hID)[3]);
        hArray[1] = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", ((byte[])hID)[4], ((byte[])hID)[5], ((byte[])hID)[6], ((byte[])hID)[7]);
        hArray[2] = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", ((byte[])hID)[8], ((byte[])hID)[9], ((byte[])hID)[10], ((byte[])hID)[11]);
        hArray[3] = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", ((byte[])hID)[12], ((byte[])hID)[13], ((byte[])hID)[14], ((byte[])hID)[15]);
        hArray[4] = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", ((byte[])hID)[16], ((byte[])hID)[17], ((byte[])hID)[18], ((byte[])hID)[19]);
        return string.Concat(hArray);
      }
    }
    private void hClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
    {
      // Error and Cancelled are checked first because Result throws when the request failed; the
      // stream is then disposed unread.
      if (e.Error != null) return;
      if (e.Cancelled) return;
      using (e.Result) { }
    }
    private void hButtonSplash_Click(object sender, RoutedEventArgs e)
    {
      // Any navigation failure is ignored, so the click may do nothing.
      try { HtmlPage.Window.Navigate(hNS as Uri, "_top", ""); } catch (Exception) { }
    }
    private void hButton_Loaded(object sender, RoutedEventArgs e)
    {
      (sender as Button).Content = (hNS as Uri).OriginalString;
    }
    /// <summary>
    /// Holds the Uri returned by Init, or null when hosting is approved.
    /// </summary>
    private object hNS;
    private object hID;
  }
  public class SIBoot
  {
    public SIBoot() { }
  }
  public class SIWest
  {
    internal object Init(UIElement hUI)
    {
      // The returned attributes are discarded.
      Assembly.GetExecutingAssembly().GetCustomAttributes(true);
      // Parsing the first 64 characters as hex and re-formatting them gives the lowercase form
      // that ToHexString also produces for the HMAC digests, so IndexOf can compare them exactly.
      string strHex = ToHexString(ToHexBytes(strData1.Substring(0, 64)));
      string[] hPages = GetPartial(PageURL);
      if (hPages != null && Array.IndexOf(hPages, strHex) >= 0)
      {
        string[] hApps = GetPartial(AppURL);
        if (hApps != null && Array.IndexOf(hApps, strHex) >= 0) return null;
      }
      Application hApp = Application.Current;
      // If a root visual already exists, it is left in place and StartApp is not invoked.
      if (hApp.RootVisual == null)
      {
        hApp.RootVisual = hUI as UIElement;
        hUI.UpdateLayout();
        ((MethodInfo)hApp.GetType().GetMethod("StartApp")).Invoke(hApp, null);
      }
      return new Uri(strData2, UriKind.Absolute);
    }
    private string[] GetPartial(string strInput)
    {
      if (strInput == null) return null;
      // The characters after the first 64 of strData1 are the HMAC key.
      HMACSHA256 hMAC = new HMACSHA256(System.Text.Encoding.UTF8.GetBytes(strData1.Substring(64)));
      string[] hSplit = (strInput as string).Split(new char[] { '/' });
      int iCount = hSplit.Length;
      List<string> hList = new List<string>();
      for (int iIndex = 3; iIndex <= iCount; iIndex++)
      {
        string strPart = string.Join("/", hSplit, 0, iIndex);
        {
          if (iIndex < iCount) strPart += "/";
          else if (hSplit[iCount - 1] == "") continue;
        }
        byte[] hBytes = System.Text.Encoding.UTF8.GetBytes(strPart);
        string hHex = ToHexString(hMAC.ComputeHash(hBytes, 0, hBytes.Length));
        hList.Add(hHex);
      }
      return hList.ToArray();
    }
    private string PageURL
    {
      get
      {
        // On failure it returns "", which GetPartial turns into an empty array, so the check
        // fails.
        try { return HtmlPage.Document.DocumentUri.AbsoluteUri; } catch (Exception) { return ""; }
      }
    }
    private string AppURL
    {
      get
      {
        try { return Application.Current.Host.Source.AbsoluteUri; } catch (Exception) { return ""; }
      }
    }
    private static string ToHexString(byte[] hBytes)
    {
      string hHex = "";
      foreach (byte iIndex in hBytes)
        hHex += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}", iIndex);
      return hHex;
    }
    private static byte[] ToHexBytes(string strHex)
    {
      List<byte> hList = new List<byte>();
      // An odd-length input throws from Substring on the last pair.
      for (int iIndex = 0; iIndex < strHex.Length; iIndex += 2)
        hList.Add(Byte.Parse(strHex.Substring(iIndex, 2), System.Globalization.NumberStyles.HexNumber));
      return hList.ToArray();
    }
    private const string strData1 = "37950d9d5f44a515c9f46551a5ca1ea208385a70501de7863cfa1005143ee241ac7ca78335e996f0583e9a625c3dc640";
    private const string strData2 = "http://chess.vendor.example/";
  }
}
