/*
 * Loads the agent's connection settings from a key=value text file, builds an XML ClientRequest
 * describing this machine, posts it over HTTPS and applies the XML ClientResponse to local state
 * and to an Access database. A call usually runs initializeServerSettings (directly or inside
 * getConfigs and sendHttpSPostRequest), then createXMLClientRequest, then SendAndReceive, which
 * posts through sendHttpSPostRequest and parses the reply through readServerResponse. Instance
 * fields carry state between these steps: addp decides whether the next request includes the
 * password, createLOG and nooflines ask the next request to attach log lines, and UniqueId and
 * PolicyInfo carry server results. Status values are saved to and read from a small serialized
 * text file by createSerialize and readSerialize, and readSerialize also refreshes UniqueId.
 * Connection outcome is kept in isConnected, isRegistered, Msg and statuS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Data;
using System.Data.OleDb;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Configuration;
using BridgeCheckerService;
using System.Net.NetworkInformation;
using System.Xml;
using System.Management;
using System.Timers;
using System.Collections;
using csdlite;
namespace BridgeChecker
{
    /// <summary>
    /// Holds both per-instance state and static file paths, so one instance should drive one
    /// request/response cycle at a time; several public fields are read and written by different
    /// methods in a fixed order.
    /// </summary>
    public class BCManager
    {
        private CryptorEngine CE = new CryptorEngine();

        /// <summary>
        /// Windows path APIs accept both forward and back slashes, so the mixed separators in these
        /// paths all resolve inside the same CommonApplicationData folder.
        /// </summary>
        public static string pathOfAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
        /// <summary>
        /// The config file holds lines such as serverhost=, profileid= and pkey=;
        /// initializeServerSettings reads it and SaveTotxtfile and savePWD rewrite it.
        /// </summary>
        public static string pathOfConfigFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker/bc_do_not_delete.txt";
        /// <summary>
        /// Access database opened by GetAdapters4Xml for the adapter list.
        /// </summary>
        public static string pathOfDB = pathOfAppDataFolder + "/settings.mdb";
        /// <summary>
        /// Read only through a copy made by getlogDATA.
        /// </summary>
        public static string pathOfLogFile = pathOfAppDataFolder + "\\bclog.log";
        /// <summary>
        /// When this file exists, createXMLClientRequest takes the password from its PASSWORD= line
        /// and forces the password into the request.
        /// </summary>
        public static string pathOfTempFile = pathOfAppDataFolder + "\\inputparams.txt";
        public static string pathOftempLogFile = pathOfAppDataFolder + "\\bclogtemp.log";

        private Thread serverThread;

        private System.Timers.Timer serverCaller = new System.Timers.Timer();
        public bool   CheckForServer = true;
        /// <summary>
        /// Replaced with a new connection on every GetAdapters4Xml call and closed at the end of
        /// that call.
        /// </summary>
        public OleDbConnection myConnection;
        /// <summary>
        /// Comes from the config file, or from the suffix of the decrypted profile id, which
        /// overrides any serverhost line.
        /// </summary>
        public String serverhost { get; set; }  // property
        public int serverport { get; set; }    // property
        /// <summary>
        /// Plain profile id after Decrypt and after any "-suffix" has been split off.
        /// </summary>
        public string profileid { get; set; }   // property
        /// <summary>
        /// Plain profile key after Decrypt.
        /// </summary>
        public string pkey { get; set; }  // property
        /// <summary>
        /// Set by a removeStation command in the server reply; SendAndReceive then reports the
        /// agent as not registered.
        /// </summary>
        public bool removeStation = false;
        /// <summary>
        /// Last outcome of sendHttpSPostRequest: the response body on success, otherwise the same
        /// text it returned.
        /// </summary>
        public string response = "";
        /// <summary>
        /// Re-entry flag for sendHttpSPostRequest: set on entry and cleared on every return path,
        /// including the catch; while it is true, other calls return "Already in execution." at
        /// once.
        /// </summary>
        public bool ISrunning = false;
        public bool isConnected { get; set; }
        public bool isRegistered { get; set; }
        /// <summary>
        /// null after readServerResponse means the reply held no error; SendAndReceive branches on
        /// this value.
        /// </summary>
        public String Msg { get; set; }
        /// <summary>
        /// Status text for display, set by SendAndReceive, readServerResponse and SendCommand.
        /// </summary>
        public String statuS { get; set; }
        /// <summary>
        /// Set to "got" when a policyInfo command arrives; SendAndReceive clears it after reporting
        /// "Success".
        /// </summary>
        public string PolicyInfo { get; set; }
        /// <summary>
        /// Sent as uniqueId in each request; filled from the server's uniqueId command or from the
        /// serialized status file, and cleared by NOT_EXISTS or removeStation.
        /// </summary>
        public string UniqueId { get; set; }

        public TcpListener serverSocket;
        private TcpClient client;

        /// <summary>
        /// Default server base, used when the decrypted profile id carries no usable host suffix.
        /// </summary>
        public string SHost = "https://www.manage.station-portal.example";

        private BridgeCheckerService.AdapterInfo obj = new BridgeCheckerService.AdapterInfo();

        /// <summary>
        /// Filled by createXMLClientRequest; only its ProfileId and ProfileKey are read back when
        /// the XML is built.
        /// </summary>
        private CommonAdapterInfo obj1 = new CommonAdapterInfo();

        public bool isstart = false;
        /// <summary>
        /// When true, createXMLClientRequest adds the password element; only a SendAndReceive that
        /// ends in "Success" sets it back to false.
        /// </summary>
        public bool addp = false;
        /// <summary>
        /// Receives the message of any exception raised while initializeServerSettings reads the
        /// config file.
        /// </summary>
        public string tempstr;
        /// <summary>
        /// The semicolon-separated status string last built by createSerialize.
        /// </summary>
        public string serializedStatus = "";
        public string catcherror = "";

        public string universalError = "";
        /// <summary>
        /// Number of log lines the server asked for, kept as text; reset to "0" once a request has
        /// been built.
        /// </summary>
        public string nooflines = "";
        /// <summary>
        /// Set by an agentLogInfo command, consumed and cleared by the next createXMLClientRequest.
        /// </summary>
        public bool createLOG = false;
        /// <summary>
        /// Total line count of the log copy read by the last getlogDATA call.
        /// </summary>
        public int logLineCount = 0;

        public static string pathofSer = pathOfAppDataFolder + "\\serializedx.txt";

        /// <summary>
        /// Busy flag for createSerialize, cleared in its finally block so a failed write does not
        /// block later calls.
        /// </summary>
        public bool checkForSerialization = false;

        /// <summary>
        /// Each line is matched by prefix and its value is taken after the first "="; a line
        /// without "=" gives IndexOf -1, so the whole line becomes the value. A missing file or any
        /// parse failure stops the loop, leaves the remaining fields with their previous values and
        /// stores the message in tempstr.
        /// </summary>
        public void initializeServerSettings()
        {
            try
            {
                // ReadAllLines throws when the file does not exist; the outer catch handles that
                // case.
                String[] lines =

               File.ReadAllLines(pathOfConfigFile);
                foreach (string line in lines)
                {
                    if (line.Length > 0)
                    {
                        // StartsWith matches any line beginning with the key, so serverhostX=...
                        // is read as serverhost too.
                        if (line.StartsWith("serverhost"))
                        {
                            serverhost = line.Substring(line.IndexOf("=") + 1);
                        }
                        else if (line.StartsWith("serverport"))
                        {
                            // Example: "serverport=8080" gives "8080" and then 8080; an empty
                            // value leaves serverport unchanged.
                            String _serverport = line.Substring(line.IndexOf("=") + 1);
                            if (!String.IsNullOrEmpty(_serverport))
                            {
                                // Non-numeric text makes ToInt32 throw FormatException, which ends
                                // processing of all later lines.
                                serverport = System.Convert.ToInt32(_serverport);
                            }
                        }
                        else if (line.StartsWith("profileid"))
                        {
                            // Empty values are stored as they are and skip Decrypt.
                            if (line.Substring(line.IndexOf("=") + 1) == "")
                            {
                                profileid = line.Substring(line.IndexOf("=") + 1);
                            }
                            else
                            {
                                // The decrypted value may have the form id-host. Examples:
                                // "1234-delta" gives profileid "1234" and the delta host; "1234-"
                                // gives "1234" and SHost; "1234-abc-def" gives "1234" and host
                                // "abc-def", since only the first hyphen splits.
                                profileid = Decrypt(line.Substring(line.IndexOf("=") + 1), true);

                                // IndexOf > 0 needs at least one character before the hyphen; a
                                // value starting with "-" falls to the else branch.
                                if (profileid.IndexOf('-') > 0)
                                {
                                    string temp = profileid;
                                    profileid = profileid.Substring(0, profileid.IndexOf('-'));
                                    temp = temp.Remove(0, temp.IndexOf('-') + 1);
                                  
                                    this.serverhost = temp;

                                    if (temp == "")
                                    {
                                        serverhost = SHost;
                                    }
                                    else if (temp.ToLower() == "delta")
                                    {
                                        serverhost = "http://delta.station-portal.example";
                                    }
                                    else
                                    {
                                        this.serverhost = temp;
                                    }

                                }
                                else
                                {
                                    // With no hyphen, IndexOf returns -1, Substring throws and the
                                    // empty catch keeps the whole decrypted value; with a leading
                                    // hyphen, Substring(0, 0) leaves profileid empty.
                                    try
                                    {
                                        profileid = profileid.Substring(0, profileid.IndexOf('-'));
                                    }
                                    catch
                                    {

                                    }

                                    //@@ I m using static host for old profiles
                                    serverhost = SHost;
                                }

                            }
                        }
                        else if (line.StartsWith("pkey"))
                        {
                            // Same rule as profileid: empty stays empty, anything else goes
                            // through Decrypt, and a failed decrypt ends the loop.
                            if (line.Substring(line.IndexOf("=") + 1) == "")
                            {
                                pkey = line.Substring(line.IndexOf("=") + 1);
                            }
                            else
                            {
                                pkey = Decrypt(line.Substring(line.IndexOf("=") + 1), true);
                            }
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                tempstr = e1.Message;
            }
            
        }

        /// <summary>
        /// Sends a custom control code to the Windows service named below;
        /// ServiceController.ExecuteCommand accepts custom codes from 128 to 255. When the service
        /// is stopped, nothing is sent and only statuS is set.
        /// </summary>
        private void SendCommand(int command)
        {
            ServiceController MyServiceController = new ServiceController("BridgeCheckerservice");

            if (MyServiceController.Status == ServiceControllerStatus.Running)
            {
                MyServiceController.ExecuteCommand(command);
            }
            else
            {
                statuS = "Settings saved but BrdigeChecker service is not running...";

            }
        }



      private static TextWriter logger1 = null;
      private static bool LoggingEnaled1 = true;

      /// <summary>
      /// Turns the text into UTF-8 bytes, encrypts them with TripleDES in ECB mode with PKCS7
      /// padding and returns Base64. With useHashing the key is the 16-byte MD5 hash of the key
      /// text, a length TripleDES accepts as a two-key key. Decrypt must be called with the same
      /// useHashing value to reverse it.
      /// </summary>
      public String Encrypt(String toEncrypt, bool useHashing)
      {
          byte[] keyArray;
          byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

          System.Configuration.AppSettingsReader settingsReader =
                                              new AppSettingsReader();
         string key = "ABC";
          //If hashing use get hashcode regards to your key
          if (useHashing)
          {
              MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
              keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
              //Always release the resources and flush data
              // of the Cryptographic service provide. Best Practice
              hashmd5.Clear();
          }
          else
              keyArray = UTF8Encoding.UTF8.GetBytes(key);

          TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
          //set the secret key for the tripleDES algorithm
          tdes.Key = keyArray;
          //mode of operation. there are other 4 modes. 
          //We choose ECB(Electronic code Book)
          tdes.Mode = CipherMode.ECB;
          //padding mode(if any extra byte added)
          tdes.Padding = PaddingMode.PKCS7;

          // PKCS7 pads up to the 8-byte block size: a 5-byte input gets 3 padding bytes, giving 8
          // bytes of ciphertext and a 12-character Base64 string.
          ICryptoTransform cTransform = tdes.CreateEncryptor();
          //transform the specified region of bytes array to resultArray
          byte[] resultArray =
            cTransform.TransformFinalBlock(toEncryptArray, 0,
            toEncryptArray.Length);
          //Release resources held by TripleDes Encryptor                
          tdes.Clear();
          //Return the encrypted data into unreadable string format
          return Convert.ToBase64String(resultArray, 0, resultArray.Length);
      }

      /// <summary>
      /// Reverses Encrypt: Base64 decode, TripleDES ECB decrypt with the same derived key, PKCS7
      /// unpad, then UTF-8 decode. Invalid Base64 throws FormatException and a wrong key or broken
      /// padding throws CryptographicException; initializeServerSettings catches both.
      /// </summary>
      public  string Decrypt(string cipherString, bool useHashing)
      {
          byte[] keyArray;
          //get the byte code of the string
          byte[] toEncryptArray = Convert.FromBase64String(cipherString);

          System.Configuration.AppSettingsReader settingsReader =
                                              new AppSettingsReader();
          string key = "ABC";

          if (useHashing)
          {
              //if hashing was used get the hash code with regards to your key
              MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
              keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
              //release any resource held by the MD5CryptoServiceProvider

              hashmd5.Clear();
          }
          else
          {
              //if hashing was not implemented get the byte code of the key
              keyArray = UTF8Encoding.UTF8.GetBytes(key);
          }

          TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
          //set the secret key for the tripleDES algorithm
          tdes.Key = keyArray;
          //mode of operation. there are other 4 modes.
          //We choose ECB(Electronic code Book)

          tdes.Mode = CipherMode.ECB;
          //padding mode(if any extra byte added)
          tdes.Padding = PaddingMode.PKCS7;

          // TransformFinalBlock removes the PKCS7 padding bytes, so the result has the original
          // plaintext length.
          ICryptoTransform cTransform = tdes.CreateDecryptor();
          byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray,
                                                              0, toEncryptArray.Length);
          //Release resources held by TripleDes Encryptor
          tdes.Clear();
          //return the Clear decrypted TEXT

          return UTF8Encoding.UTF8.GetString(resultArray);
      }

      /// <summary>
      /// Rewrites the config file with every existing line except passW= lines, then adds one
      /// passW= line holding the value returned by CE.Encrypt. initializeServerSettings has no
      /// passW branch, so this line does not change the loaded settings. Any failure is swallowed
      /// and may leave the file unchanged or partly written.
      /// </summary>
      public   void savePWD(string pwd)
      {
          String pwdea = CE.Encrypt(pwd, true);
          try
          {
              if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MireTor\\BridgeChecker"))
              {
                  Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MireTor\\BridgeChecker");
              }

              // All lines are read into memory before the StreamWriter below opens the file,
              // because that constructor truncates it.
              string filePath = pathOfConfigFile;

              // The other settings in the file are written back, so only the password line changes.
              String[] otherLines = File.Exists(filePath) ? File.ReadAllLines(filePath).Where(line => !line.StartsWith("passW=")).ToArray() : new String[0];
              TextWriter tw = new StreamWriter(filePath);
              foreach (String line in otherLines)
              {
                  tw.WriteLine(line);
              }
              tw.WriteLine("passW=" + pwdea);
              tw.Close();
          }
          catch
          {

          }
      }

      /// <summary>
      /// Reads the first stationid= value from the existing config, then rewrites the whole file
      /// with stationid, serverhost, profileid and pkey lines. profileid and pkey are stored as
      /// values returned by CE.Encrypt. Any other lines, including passW=, are dropped by the
      /// rewrite. Returns a status text for display.
      /// </summary>
      public String SaveTotxtfile(string profileI, string profileK)
      {
          // Makes the next request include the password, since the profile has just been saved.
          addp = true;
          

          string temp = profileI;
          String profileIm = profileI;
          String profileId = CE.Encrypt(profileIm, true);
          String profileKey = CE.Encrypt(profileK, true);

          String serverHost = "";
          // serverPort stays empty in this method, so no serverport line is written and the
          // serverport field keeps its value.
          String serverPort = "";

                // A missing file or read error is swallowed, leaving serverHost empty.
                try
                {
                    String[] lines =

               File.ReadAllLines(pathOfConfigFile);
                    foreach (string line in lines)
                    {
                        if (line.Length > 0)
                        {
                            if (line.StartsWith("stationid"))
                            {
                                serverHost = line.Substring(line.IndexOf("=") + 1);
                                break;
                            }
                            
                        }
                    }
                }
                catch (Exception e1)
                {

                }
          String conf = "";
          try
          {
              if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MireTor\\BridgeChecker"))
              {
                  Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MireTor\\BridgeChecker");
              }

              String filePath = pathOfConfigFile;
              
              // The StreamWriter truncates the file, so the stationid read above has to happen
              // first.
              TextWriter tw = new StreamWriter(filePath);

              // serverhost takes the stationid value, which is empty when no stationid line was
              // found.
              this.serverhost = serverHost;


              if (!String.IsNullOrEmpty(serverPort))
              {
                  this.serverport = System.Convert.ToInt32(serverPort);
              }

                  if (!String.IsNullOrEmpty(this.profileid) && !this.profileid.Equals(profileId))
                      {
                          addp = true;
                      }
                      // The plain values, as initializeServerSettings reads them back from the file.
                      this.profileid = profileIm.Split('-')[0];
                      this.pkey = profileK;

              // profileid is written after serverhost, so on reload the host taken from the
              // profile suffix replaces the serverhost line.
              tw.WriteLine("stationid=" + serverHost);
              tw.WriteLine("serverhost=" + this.serverhost);
              if (!String.IsNullOrEmpty(serverPort))
              {
                  tw.WriteLine("serverport=" + serverPort);
              }
              tw.WriteLine("profileid=" + profileId);
              tw.WriteLine("pkey=" + profileKey);
              tw.Close();
              conf = "Configuration information saved.";
              return conf;
          }
          catch (Exception ex)
          {
              // Exceptions from creating the folder or writing the file end up here.
              conf = "Sorry! unable to save settings. Plz try later.";
              return conf;
          }
      }

      /// <summary>
      /// Scans the key's value names for an exact, case-sensitive "DeviceId" and returns that value
      /// as text, or "" when none matches. A null rkey or a read error triggers CreateFromKeys and
      /// returns "".
      /// </summary>
      public   string getDeviceId(RegistryKey rkey)
      {
          try
          {
              String[] names = rkey.GetValueNames();
              String value = "";
              foreach (String str in names)
              {
                  if (str.Equals("DeviceId"))
                  {
                      value = rkey.GetValue(str).ToString();
                      break;
                  }
              }
              return value;
          }
          catch(Exception ex)
          {
              CreateFromKeys();
              return "";
          }
      }

      /// <summary>
      /// Creates or opens HKCU\SOFTWARE\BridgeChecker and writes an empty DeviceID value to it;
      /// CreateSubKey opens the key if it already exists. Any failure is swallowed.
      /// </summary>
      public void CreateFromKeys()
      {
          try
          {


              RegistryKey sk1 = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);

              RegistryKey nKey = sk1.CreateSubKey("BridgeChecker");
              nKey = sk1.OpenSubKey("BridgeChecker", true);

              RegistryKey rKey = Registry.CurrentUser.OpenSubKey("SOFTWARE", true).OpenSubKey("BridgeChecker", true);

              WriteToKeys(rKey, "DeviceID", "");
              rKey.Close();

          }
          catch (Exception ex)
          {
          }
      }

      /// <summary>
      /// With a null rkey, opens HKCU\SOFTWARE\BridgeChecker for writing; if that key is missing,
      /// OpenSubKey returns null and the NullReferenceException is swallowed, so nothing is
      /// written. A string value is stored as a registry string.
      /// </summary>
      public  void WriteToKeys(RegistryKey rkey, string key, string value)
      {
          try
          {
              if (rkey == null)
              {
                  rkey = Registry.CurrentUser.OpenSubKey("SOFTWARE", true).OpenSubKey("BridgeChecker", true);
              }

              rkey.SetValue(key, value);
          }
          catch (Exception ex)
          {
          }
      }

      /// <summary>
      /// Stores "1" or "0" under alldisabled in the process's appSettings collection; no save
      /// follows, so no config file is written here.
      /// </summary>
      public void setConfig(bool variable)
      {
          if (variable == true)
          {
              ConfigurationSettings.AppSettings.Set("alldisabled", "1");
          }
          else if (variable == false)
         {
             ConfigurationSettings.AppSettings.Set("alldisabled", "0");
         }
      }

      /// <summary>
      /// Null or empty values are ignored, so the stored password cannot be cleared through this
      /// method.
      /// </summary>
      public void setConfigPassword(string variable)
      {
          if (!String.IsNullOrEmpty(variable))
          {
              ConfigurationSettings.AppSettings.Set("password", variable);
          }
      }
        
      /// <summary>
      /// Builds the ClientRequest XML: profile id and key, machine name, OS caption, MAC, BIOS
      /// serial as DeviceId, uniqueId, an optional password, the adapter list from the database,
      /// three Command status entries and optional log lines. Returns OuterXml. An IOException
      /// gives "" and any other exception gives its message, so callers cannot tell a failure from
      /// XML except by content.
      /// </summary>
      public  string createXMLClientRequest()
      {
          try
          {
             
              // profileid and pkey must already be loaded by initializeServerSettings or
              // SaveTotxtfile; they are copied as they stand.
              obj1.ProfileId = profileid;
              obj1.ProfileKey = pkey;
              obj1.SystemName = Environment.MachineName;

              ManagementObjectSearcher mos1 = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
              string temp = string.Empty;

              // Only the first OS instance is read; a null Caption throws and the outer catch
              // returns the message.
              foreach (ManagementObject mo in mos1.Get())
              {
                  temp = mo["Caption"].ToString(); break;
              }

              obj1.SystemType = temp;
              obj1.CommandStatus = "success";

              obj1.MACAddress = getHostMacAddress("ethernet");
              StringBuilder sb = new StringBuilder();
              String xmlString = "";
              string Serialno = String.Empty;
              try
              {

                  string left = "", stt_status = "";
                  bool conne, regis, remStation;

                  // Called for its side effect: readSerialize sets UniqueId from the <uid> part of
                  // the serialized file before uniqueIdElement is filled below. The out values are
                  // discarded.
                  readSerialize(out left, out conne, out regis, out remStation, out stt_status);


              }
              catch (Exception ex)
              {

              }

              ManagementClass mc = new ManagementClass("win32_BIOS");
              ManagementObjectCollection moc = mc.GetInstances();
              // Only the first BIOS instance is used; a null SerialNumber throws and the outer
              // catch returns the message.
              foreach (ManagementObject mo in moc)
              {

                  Serialno = mo.Properties["SerialNumber"].Value.ToString();

                  break;
              }
              #region password if tempfile exists
              string rePWD = null;
              // The temp file both forces the password into the request and supplies it: the last
              // PASSWORD= line wins, and a missing or empty value falls back to "123".
              if (System.IO.File.Exists(pathOfTempFile))
              {
                  addp = true;
                  String[] lines_s =

               File.ReadAllLines(pathOfTempFile);
                  foreach (string line_s in lines_s)
                  {
                      if (line_s.Length > 0)
                      {
                          if (line_s.StartsWith("PASSWORD"))
                          {
                              rePWD = line_s.Substring(line_s.IndexOf("=") + 1);

                          }

                          


                      }
                  }
                  if (String.IsNullOrEmpty(rePWD))
                  {
                      rePWD = "123";
                  }
                  ConfigurationSettings.AppSettings.Set("password", rePWD);
              }
              else
              {
                  // Without the temp file, the password is whatever the appSettings collection
                  // holds, possibly set earlier by a password command in a server reply.
                  rePWD = ConfigurationSettings.AppSettings.Get("password");
              }

              // Both paths end with a non-empty password that is written back to appSettings.
              if (String.IsNullOrEmpty(rePWD))
              {
                  rePWD = "123";
              }
              ConfigurationSettings.AppSettings.Set("password", rePWD);
              #endregion


              XmlDocument xmlDoc = new XmlDocument();

              XmlNode declarationNode = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
              xmlDoc.AppendChild(declarationNode);

              XmlNode clientRequestNode = xmlDoc.CreateElement("ClientRequest");
              xmlDoc.AppendChild(clientRequestNode);

              // Each element is created once and reused; repeated structures such as Adapter and
              // Command are filled in place and then cloned into the tree.
              XmlElement profileIdElement = xmlDoc.CreateElement("ProfileId");  
              XmlElement profileKeyElement = xmlDoc.CreateElement("ProfileKey");
              XmlElement systemNameElement = xmlDoc.CreateElement("SystemName");
              XmlElement systemTypeElement = xmlDoc.CreateElement("SystemType");
              XmlElement macAddressElement = xmlDoc.CreateElement("MACAddress");
              XmlElement serialNumberElement = xmlDoc.CreateElement("DeviceId");
              XmlElement uniqueIdElement = xmlDoc.CreateElement("uniqueId");
            
              XmlElement systemAdaptetElement = xmlDoc.CreateElement("SystemAdapters");
              XmlElement adapterElement = xmlDoc.CreateElement("Adapter");
              XmlElement displayNameElement = xmlDoc.CreateElement("DisplayName");
              XmlElement deviceNameElement = xmlDoc.CreateElement("DeviceName");
              XmlElement statusElement = xmlDoc.CreateElement("Status");
              XmlElement categoryElement = xmlDoc.CreateElement("Category");
              XmlElement typeElement = xmlDoc.CreateElement("Type");
              XmlElement macaddElement = xmlDoc.CreateElement("Mac");
              
              XmlElement commandStatusElement = xmlDoc.CreateElement("CommandStatus");
              XmlElement commandElement = xmlDoc.CreateElement("Command");
              XmlElement statusInCommand = xmlDoc.CreateElement("status");
              XmlElement paramsElement = xmlDoc.CreateElement("Params");
              XmlElement paramElement = xmlDoc.CreateElement("Param");
              XmlElement nameElement = xmlDoc.CreateElement("name");
              XmlElement valueElement = xmlDoc.CreateElement("value");
              XmlElement passwordElement = xmlDoc.CreateElement("password");

              XmlElement logDataElement = xmlDoc.CreateElement("stationLogData");
              XmlElement numberoflinesElement = xmlDoc.CreateElement("logData");
              XmlElement logDataElement1 = xmlDoc.CreateElement("logLines");
        
              // AppendChild adds the node by reference, so setting InnerText afterwards still
              // changes the node in the document.
              clientRequestNode.AppendChild(profileIdElement);
              profileIdElement.InnerText = obj1.ProfileId;

              clientRequestNode.AppendChild(profileKeyElement);
              profileKeyElement.InnerText = obj1.ProfileKey;

              clientRequestNode.AppendChild(systemNameElement);
              systemNameElement.InnerText = Environment.MachineName;

              clientRequestNode.AppendChild(systemTypeElement);
              systemTypeElement.InnerText = temp;

              clientRequestNode.AppendChild(macAddressElement);
              macAddressElement.InnerText = getHostMacAddress("ethernet");

              clientRequestNode.AppendChild(serialNumberElement);
              serialNumberElement.InnerText = Serialno;

              clientRequestNode.AppendChild(uniqueIdElement);
              uniqueIdElement.InnerText = UniqueId;

              // The password goes out only when addp is set: after a save, a temp password file, a
              // changed profile id, or a reply that was not a full success.
              if (addp)
              {
                  clientRequestNode.AppendChild(passwordElement);
                 

                  passwordElement.InnerText = rePWD;
              }

              clientRequestNode.AppendChild(systemAdaptetElement);
              // Fills the shared Adapter template once per database row and appends a clone of it
              // to SystemAdapters each time.
              GetAdapters4Xml(systemAdaptetElement,adapterElement, displayNameElement, deviceNameElement,statusElement, categoryElement, typeElement,macaddElement);

              clientRequestNode.AppendChild(commandStatusElement);
              
              // Command template: Command(name)/status plus Params/Param/name and value, reused
              // for all three entries.
              commandElement.AppendChild(statusInCommand);
              commandElement.AppendChild(paramsElement);
              paramsElement.AppendChild(paramElement);
              paramElement.AppendChild(nameElement);
              paramElement.AppendChild(valueElement);

              // The template is changed in place, so earlier values carry forward: adapterInfo
              // gets empty name and value, policyInfo gets policyName/BCMode_Policy_1, and
              // removeStation overwrites them with stationMAC and the Ethernet MAC.
              String[] names = { "adapterInfo", "policyInfo","removeStation" };
              foreach (String str in names)
              {
                  commandElement.SetAttribute("name", str);
                  statusInCommand.InnerText = "success";
                  if (str == "policyInfo")
                  {
                      nameElement.InnerText = "policyName";
                      valueElement.InnerText = "BCMode_Policy_1";

                  }
                 else if (str=="removeStation")
                  {
                      nameElement.InnerText = "stationMAC";
                      valueElement.InnerText = getHostMacAddress("ethernet");

                  }
                 

                  // Clone copies the whole subtree; appending the template itself would move the
                  // same node each time, leaving only one Command.
                  commandStatusElement.AppendChild(commandElement.Clone());
              }
              
              try
              {
                  // Example: nooflines "50" gives logLines 50 and a CDATA section with up to the
                  // last 50 log lines. Text that is not a number, or a number above Int16's range,
                  // makes Convert.ToInt16 throw; the empty catch then leaves logData empty while
                  // logLines is still sent.
                  if (createLOG)
                  {
                      clientRequestNode.AppendChild(logDataElement);
                      logDataElement.AppendChild(logDataElement1);
                      logDataElement1.InnerText = nooflines;

                      logDataElement.AppendChild(numberoflinesElement);

                      // CDATA keeps the "<br/>" and "<p>" markup from being escaped inside the
                      // XML.
                      XmlCDataSection cdata = xmlDoc.CreateCDataSection("<p>" + getlogDATA(Convert.ToInt16(nooflines)) + "</p>");
                      numberoflinesElement.AppendChild(cdata);
                  }
              }
              catch
              {
              }

              xmlString = xmlDoc.OuterXml;
              // Cleared so the log is attached only to the first request after an agentLogInfo
              // command.
              createLOG = false;
              nooflines = "0";
              return xmlString;
          }
          catch (IOException ioe)
          {
              return "";
          }
          catch (Exception ex)
          {
              return ex.Message;
          }
      }

      /// <summary>
      /// Queries WMI network adapters, skipping those whose Manufacturer is Microsoft and those
      /// whose PNPDeviceID starts with ROOT\. For "ethernet" it takes every adapter whose
      /// GetTypeOfAdapter result contains "thernet"; for any other name it takes the adapter whose
      /// Name matches exactly. The loop does not break, so the last match wins; with no match the
      /// result is "", and a matching adapter without a MAC gives null.
      /// </summary>
      public string getHostMacAddress(String adapterName)
      {
          string macAddressesNew = "";
          string caption = "";
          string adapterType = "";
          // The C# literal yields ROOT\\% in the query text, which WQL's LIKE reads as a literal
          // backslash followed by a wildcard.
          string wmiQuery = "SELECT * FROM Win32_NetworkAdapter WHERE Manufacturer != 'Microsoft' AND NOT PNPDeviceID LIKE 'ROOT\\\\%'";
          ManagementObjectSearcher objMOS = new ManagementObjectSearcher(wmiQuery);
          ManagementObjectCollection objMOC = objMOS.Get();

          ArrayList arylist = new ArrayList();

          foreach (ManagementObject objMO in objMOC)
          {
              #region revised try
              caption = (string)objMO["Name"];//statement works for all adapter
              adapterType = GetTypeOfAdapter(caption);
              if ("ethernet".Equals(adapterName))
              {
                  //@@check ethernet
                  if (adapterType.ToLower().IndexOf("thernet") > 0)
                  {
                      macAddressesNew = (string)objMO["MACAddress"];
                  }
              }
              else if (adapterName.Equals(caption))
              {
                  macAddressesNew = (string)objMO["MACAddress"];
              }
              #endregion


          }

        
          return macAddressesNew;
      }

      /// <summary>
      /// Finds the NetworkInterface whose Description equals the name, ignoring case, and uses the
      /// name of its NetworkInterfaceType, such as Ethernet or Wireless80211. When no interface
      /// matches, it guesses from words in the name itself.
      /// </summary>
      public string GetTypeOfAdapter(String AdapterName)
      {
          String AdapterType = "";

          IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
          NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
          foreach (NetworkInterface adapter in nics)
          {
              IPInterfaceProperties properties = adapter.GetIPProperties();
              string description = adapter.Description;
              string name = adapter.Name; 


              PhysicalAddress p = adapter.GetPhysicalAddress();
              byte[] bytes = p.GetAddressBytes();
              StringBuilder sb = new StringBuilder();

              string NetworkInterfaceType =adapter.NetworkInterfaceType.ToString();

              if (description.ToLower() == AdapterName.ToLower())
              {
                  AdapterType = NetworkInterfaceType;
                  break;
              } 
          }
          
          // Example: "Ethernet" lowercases to "ethernet", where "thernet" is at index 1, so it is
          // returned; "GigabitEthernet" passes the same way.
          if (AdapterType.ToLower().IndexOf("thernet") > 0)
          {
              return AdapterType;
          }
          else if (AdapterType.IndexOf("less") > 0)
          {
              return AdapterType;
          }
          else if (AdapterType == "")
          {
              if (AdapterName.ToLower().IndexOf("mobile") >= 0)
              {
                  return "Mobile";
              }
              else if (AdapterName.ToLower().IndexOf("modem") >= 0)
              {
                  return "Modem";
              }
              else if (AdapterName.ToLower().IndexOf("wireless") >= 0)
              {
                  return "Wireless";
              }
              else if (AdapterName.ToLower().IndexOf("thernet") >= 0)
              {
                  return "Ethernet";
              }
              else
              {
                  // Returns the empty string, since this branch runs only when AdapterType is "".
                  return AdapterType;
              }
              
          }
          else
          {
              return AdapterType;
          }
      }

      /// <summary>
      /// Opens the Access database through the Jet 4.0 OLE DB provider, which is available only to
      /// 32-bit processes, and reads each row of BC_SYSTEM_ADAPTER_LIST. Each row fills the shared
      /// template elements and appends a clone to systemAdapters. Exceptions are not caught here
      /// and reach createXMLClientRequest's catch, which returns the message instead of XML.
      /// </summary>
      private void GetAdapters4Xml(XmlElement systemAdapters, XmlElement adapter, XmlElement displayName, XmlElement deviceName, XmlElement status, XmlElement category, XmlElement type,XmlElement mac)
      {

          myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");

          myConnection.Open();
        
              string sql = "SELECT * FROM BC_SYSTEM_ADAPTER_LIST";
              OleDbCommand dbcmd = new OleDbCommand(sql, myConnection);
              OleDbDataReader dbreader = dbcmd.ExecuteReader();

              while (dbreader.Read())
              {
                  // On later rows these nodes are already children of adapter; AppendChild moves
                  // each to the end, so the child order stays DisplayName, DeviceName, Category,
                  // Type, Status, Mac.
                  adapter.AppendChild(displayName);
                  displayName.InnerText = dbreader["AdapterName"].ToString();

                  adapter.AppendChild(deviceName);
                  // DisplayName and DeviceName both come from the AdapterName column.
                  deviceName.InnerText = dbreader["AdapterName"].ToString();
                 

                  adapter.AppendChild(category);
                  category.InnerText = dbreader["AdapterCategory"].ToString();

                  adapter.AppendChild(type);
                  type.InnerText = dbreader["AdapterType"].ToString();
                 
                  String deviceID = dbreader["DeviceID"].ToString();
                  // Dial-up adapter types get their status from CSDial.entryIsActive: true gives
                  // "Connected" and false gives "Disconnected".
                  if (dbreader["AdapterType"].ToString().ToLower().Equals("mobile data card")||dbreader["AdapterType"].ToString().ToLower().Equals("modem"))
                  {
                      //@@ check connection status and set status
                     
                      CSDial cs = new CSDial();
                      bool isActive = cs.entryIsActive(dbreader["AdapterName"].ToString());

                      adapter.AppendChild(status);
                      if (isActive)
                      {
                          status.InnerText = "Connected";
                      }
                      else
                      {
                          status.InnerText = "Disconnected";
                      }

                  }
                  else
                  {
                      adapter.AppendChild(status);
                      // All other types get text mapped from a numeric connection code.
                      status.InnerText = GetConnectionstatusByAdaptername(dbreader["AdapterName"].ToString(), deviceID);
                  }

                  adapter.AppendChild(mac);
                  // Needs an exact match between the database name and a WMI adapter Name;
                  // otherwise Mac is empty.
                  mac.InnerText = getHostMacAddress(dbreader["AdapterName"].ToString());
                  // Cloning keeps this row's values fixed while the template is refilled for the
                  // next row.
                  systemAdapters.AppendChild(adapter.Clone());
              }


              dbreader.Close();
              myConnection.Close();
         

      }

      /// <summary>
      /// Maps the code string from BCUtils.getAdapterNetConnectionStatus to readable text: "2"
      /// gives "Connected" and "7" gives "Media disconnected". Codes outside 0 to 12, or empty
      /// input, give "".
      /// </summary>
      public String GetConnectionstatusByAdaptername(String adapterName, String deviceID)
      {
          String number = "";
          String connectionStatus = "";
          number = BCUtils.getAdapterNetConnectionStatus(adapterName, deviceID);

              if (number.Equals("0"))
              {
                  connectionStatus = "Disconnected";
              }
              else if (number.Equals("1"))
              {
                  connectionStatus = "Connecting";

              }
              else if (number.Equals("2"))
              {
                  connectionStatus = "Connected";

              }
              else if (number.Equals("3"))
              {
                  connectionStatus = "Disconnecting";
              }
              else if (number.Equals("4"))
              {
                  connectionStatus = "Hardware not present";
              }
              else if (number.Equals("5"))
              {
                  connectionStatus = "Hardware disabled";
              }
              else if (number.Equals("6"))
              {
                  connectionStatus = "Hardware malfunction";
              }
              else if (number.Equals("7"))
              {
                  connectionStatus = "Media disconnected";
              }
              else if (number.Equals("8"))
              {
                  connectionStatus = "Authenticating";
              }
              else if (number.Equals("9"))
              {
                  connectionStatus = "Authentication succeeded";
              }
              else if (number.Equals("10"))
              {
                  connectionStatus = "Authentication failed";
              }
              else if (number.Equals("11"))
              {
                  connectionStatus = "Invalid address";
              }
              else if (number.Equals("12"))
              {
                  connectionStatus = "Credentials required";
              }

          return connectionStatus;
      }
      
      /// <summary>
      /// Reloads settings from the config file, checks host, data and profile, then POSTs data as
      /// application/xml to serverHost plus /rest/client. The URL uses the serverHost argument; the
      /// serverhost field is only checked for being non-empty. Every outcome returns a string;
      /// failures begin with "Exception - ", and SendAndReceive relies on that prefix.
      /// </summary>
      public string sendHttpSPostRequest(string serverHost, string serverPort, string data)
      {
          if (!ISrunning)
          {
              ISrunning = true;

              try
              {
                  // Reloading replaces profileid, pkey and serverhost with the values from the
                  // file, so changes made only in memory are lost here.
                  initializeServerSettings();
                      if (String.IsNullOrEmpty(serverhost))
                      {
                          isConnected = false;
                          isRegistered = false;
                          ISrunning = false;
                          removeStation = false;
                          this.response = "Exception - Unable to connect to server.";
                          return "Exception - Unable to connect to server.";
                      }

                      // Empty data returns a "will send shortly" text without posting; the text
                      // does not begin with "Exception".
                      if (String.IsNullOrEmpty(data))
                      {
                          ISrunning = false;
                          this.response = "IN send https - Will send request shortly....";
                          return this.response;
                      }

                      string postUrl = "";

                      // Example: host H with port "8443" gives H:8443/rest/client; port "" or "0"
                      // gives H/rest/client.
                      if (String.IsNullOrEmpty(serverPort) || ("0".Equals(serverPort)))
                      {
                          postUrl = serverHost + "/rest/client";
                      }
                      else
                      {
                          postUrl = serverHost + ":" + serverPort + "/rest/client";
                      }

                      if (String.IsNullOrEmpty(profileid) || (String.IsNullOrEmpty(pkey)))
                      {
                          ISrunning = false;
                          Msg = "ProfileID and profilekey should not be empty.";
                          removeStation = false;
                          return Msg;
                      }

                      // ServicePointManager settings are process-wide, so every later HTTP request
                      // in the process is limited to TLS 1.2.
                      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                      ServicePointManager.Expect100Continue = true;
                      Uri uri = new Uri(postUrl);
                      HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);

                      webRequest.Method = "POST";
                      // KeepAlive false closes the connection after each exchange, so every call
                      // opens a new one.
                      webRequest.KeepAlive = false;
                      webRequest.ContentType = "application/xml";

                          string testData = "";
                          try{
                          testData = data;
                          }
                          catch(Exception e){
                          }
                      // ContentLength must equal the byte count actually written; it comes from
                      // the UTF-8 bytes, not the string length, since a character such as é takes
                      // 2 bytes.
                      byte[] requestBytes = Encoding.UTF8.GetBytes(testData);
                      webRequest.ContentLength = requestBytes.Length;
                      Stream requestStream = webRequest.GetRequestStream();
                      requestStream.Write(requestBytes, 0, requestBytes.Length);
                      requestStream.Close();
                      // GetResponse throws WebException for error status codes, with messages such
                      // as "The remote server returned an error: (500)"; SendAndReceive looks for
                      // that wording.
                      HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                      // The body is decoded as code page 1252 whatever the response declares, so
                      // non-ASCII UTF-8 text arrives as other characters.
                      Encoding encoding = Encoding.GetEncoding(1252);
                      StreamReader stream = new StreamReader(httpWebResponse.GetResponseStream(), encoding);
                      String response = stream.ReadToEnd();

                      httpWebResponse.Close();
                      stream.Close();
                      isConnected = true;
                      isRegistered = true;
                      ISrunning = false;
                      this.response = response;
                      return response;
              }
              catch (Exception e)
              {
                  // Only connection failures clear isConnected; other errors, such as error status
                  // codes, leave it as it was.
                  if (e.Message.ToLower().IndexOf("unable to connect") >= 0)
                  {
                      isConnected = false;
                  }
                  isRegistered = false;
                  ISrunning = false;
                  this.response = ("Exception - " + e.Message);
                  return ("Exception - " + e.Message);
              }
          }
          else
          {
              return "Already in execution.";
          }

      }

      /// <summary>
      /// Handles each ClientResponse/Command by its name attribute: adapterInfo updates adapter
      /// rows, policyInfo resets and sets policy rows, removeStation and password write a hashed
      /// password to the database, errormessage sets Msg, uniqueId sets UniqueId and agentLogInfo
      /// requests log lines. Any exception sets Msg to "Server returned an error", but commands
      /// already processed keep their effects.
      /// </summary>
      public   void readServerResponse(string doc)
      {
          try
          {
              Msg = null;
              #region change
              // Cleared first, so log lines are requested only when this reply contains
              // agentLogInfo.
              createLOG = false;          
          #endregion
              
              //Delete policy ifpresent
              //20-09-12
              if (!String.IsNullOrEmpty(doc))
              {
                  // A plain text search, case-sensitive and before any parsing: any reply
                  // containing "policyinfo" after its first character resets all BCMode_Settings
                  // rows to '0', even when the XML fails to load.
                  if (doc.IndexOf("policyinfo") > 0)
                  {
                      string sql = "update BCMode_Settings set PROPERTY_VALUE = '0'";
                      BCDBUtils db = new BCDBUtils();
                      db.ExecuteUpdateQuery(sql);
                  }
              }

              XmlDocument xmlDoc = new XmlDocument();
              // A null resolver stops the parser from fetching external resources the document
              // refers to.
              xmlDoc.XmlResolver = null;
              // Text that is not XML, such as "Already in execution.", makes LoadXml throw, which
              // lands in the catch below.
              xmlDoc.LoadXml(doc);
            
                      XmlNodeList nodeList = xmlDoc.SelectNodes("//ClientResponse/Command");
                      foreach (XmlNode node in nodeList)
                      {
                          // A Command without a name attribute throws NullReferenceException here,
                          // which skips all remaining commands.
                          if ("adapterInfo".Equals(node.Attributes["name"].Value))
                          {
                              // Expected depth: Command, then a wrapper, then an adapter node
                              // whose children are DeviceName, Type and Category; nodes without
                              // children are skipped.
                              XmlNodeList nodeList1 = node.ChildNodes;
                              foreach (XmlNode node1 in nodeList1)
                              {
                                  if (node1.HasChildNodes)
                                  {
                                      XmlNodeList nodelist2 = node1.ChildNodes;
                                      foreach (XmlNode node2 in nodelist2)
                                      {
                                          if (node2.HasChildNodes)
                                          {
                                              XmlNodeList nodelist3 = node2.ChildNodes;
                                              String deviceName = "";
                                              String aType = "";
                                              String aCategory = "";
                                              foreach (XmlNode node3 in nodelist3)
                                              {
                                                  try
                                                  {
                                                      if ("DeviceName".Equals(node3.Name))
                                                      {
                                                          deviceName = node3.InnerText;
                                                      }
                                                      if ("Type".Equals(node3.Name))
                                                      {
                                                          // Maps server wording to the stored constant;
                                                          // unknown values pass through unchanged.
                                                          aType = getType(node3.InnerText);
                                                      }

                                                      if ("Category".Equals(node3.Name))
                                                      {
                                                          aCategory = getCategory(node3.InnerText);
                                                      }
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      String adapterInfo = node3.InnerText + ":- Already Exists";
                                                  }

                                                  
                                              }

                                              // One update per adapter node; a node without
                                              // DeviceName updates rows whose AdapterName is
                                              // empty.
                                              updateAdapters(deviceName, aType, aCategory);
                                          }
                                      }

                                  }
                              }
                          }
                          // Sets every policy row to '0', then sets '1' on each row named by a
                          // ruleCode, so only the policies in this reply stay active.
                          if ("policyInfo".Equals(node.Attributes["name"].Value))
                          {
                              string sql = "update BCMode_Settings set PROPERTY_VALUE = '0'";
                              BCDBUtils db = new BCDBUtils();
                              db.ExecuteUpdateQuery(sql);

                              PolicyInfo = "got";
                              XmlNodeList nodeList1 = node.ChildNodes;
                              foreach (XmlNode node1 in nodeList1)
                              {
                                  XmlNodeList nodelist2 = node1.ChildNodes;
                                  foreach (XmlNode node2 in nodelist2)
                                  {
                                      XmlNodeList nodelist3 = node2.ChildNodes;
                                      foreach (XmlNode node3 in nodelist3)
                                      {

                                          if ("ruleCode".Equals(node3.Name))
                                          {
                                              // Example: ruleCode 3 maps to
                                              // RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED and
                                              // that row is set to '1'. An unknown code maps to ""
                                              // and matches rows whose PROPERTY_TYPE is empty;
                                              // non-numeric text throws and ends the parse.
                                              string policyName = GetPolicyName(Convert.ToInt16(node3.InnerText));
                                              string sql1 = "update BCMode_Settings set PROPERTY_VALUE = '1' where PROPERTY_TYPE = '" + policyName + "'";
                                              BCDBUtils db1 = new BCDBUtils();
                                              db1.ExecuteUpdateQuery(sql1);
                                              db1.ReleaseDBConnection();
                                          }

                                      }
                                  }
                              }
                          }
                          // Stores the hash of the current in-memory password, clears UniqueId and
                          // forces the next request to include the password; SendAndReceive then
                          // reports the agent as not registered.
                          if ("removeStation".Equals(node.Attributes["name"].Value))
                          {
                              removeStation = true;

                              String currentPwd = ConfigurationSettings.AppSettings.Get("password");
                              PasswordUtil p_util = new PasswordUtil();

                              string hashedPwd = p_util.hashCode(currentPwd);

                              string sql2 = "UPDATE AdminPasswordTable SET AdminPWD='" + hashedPwd + "'";
                              BCDBUtils db2 = new BCDBUtils();
                              db2.ExecuteUpdateQuery(sql2);
                              db2.ReleaseDBConnection();

                              UniqueId = "";

                              addp = true;
                          }
                          // A non-null Msg makes SendAndReceive treat the exchange as failed and
                          // return this text.
                          if ("errormessage".Equals(node.Attributes["name"].Value))
                          {
                              XmlNodeList nodelist1 = node.ChildNodes;
                              foreach (XmlNode node1 in nodelist1)
                              {
                                  if ("Message".Equals(node1.Name))
                                  {
                                      Msg = node1.InnerText;
                                      statuS = Msg;
                                  }
                              }


                          }

                          if ("uniqueId".Equals(node.Attributes["name"].Value))
                          {

                              XmlNodeList nodelist1 = node.ChildNodes;
                              foreach (XmlNode node1 in nodelist1)
                              {
                                  if ("value".Equals(node1.Name))
                                  {
                                      // NOT_EXISTS clears the id; any other text is stored as
                                      // given and sent back with the next request.
                                      if ("NOT_EXISTS".Equals(node1.InnerText))
                                      {
                                          //empty as got cleared
                                          UniqueId = "";
                                      }
                                      else
                                      {
                                          String val = node1.InnerText;

                                          UniqueId = val;

                                      }
                                  }
                              }
                          }


                          if ("password".Equals(node.Attributes["name"].Value))
                          {

                              XmlNodeList nodelist1 = node.ChildNodes;
                              foreach (XmlNode node1 in nodelist1)
                              {
                                  // Empty values are ignored; a non-empty one updates both the
                                  // in-memory appSettings password and the stored hash.
                                  if ("value".Equals(node1.Name)&& !String.IsNullOrEmpty(node1.InnerText))
                                  {

                                          PasswordUtil p_util = new PasswordUtil();

                                          ConfigurationSettings.AppSettings.Set("password", node1.InnerText);
                                          string hashedPwd = p_util.hashCode(node1.InnerText);

                                          string sql2 = "UPDATE AdminPasswordTable SET AdminPWD='" + hashedPwd + "'";
                                          BCDBUtils db2 = new BCDBUtils();
                                          db2.ExecuteUpdateQuery(sql2);
                                          db2.ReleaseDBConnection();
                                  }
                              }
                          }

                          if ("agentLogInfo".Equals(node.Attributes["name"].Value))
                          {
                              XmlNodeList nodelist1 = node.ChildNodes;
                              foreach (XmlNode node1 in nodelist1)
                              {
                                  // Only a non-empty NumberOfLines turns on log upload; its text
                                  // is parsed later by createXMLClientRequest.
                                  if ("NumberOfLines".Equals(node1.Name) && !String.IsNullOrEmpty(node1.InnerText))
                                  {
                                      createLOG = true;

                                      nooflines = node1.InnerText;
                                  
                                  }
                              }
                          }
                      }
                      
          }

          catch (Exception ex)
          {
              // Any failure in loading or handling the reply overwrites an earlier Msg with this
              // generic text.
              Msg = "Server returned an error";

              statuS = Msg;
          }
      }



      /// <summary>
      /// Maps rule codes 1 to 6 to policy names; any other code gives "". At most one test can
      /// match, so the order of the ifs does not matter.
      /// </summary>
      public string GetPolicyName(int ruleCode)
      {
          string rule = "";
          if (ruleCode == 1)
          {
              rule = BCConstants.RULE_PRIMARY_ENABLE_DISABLE_SECONDARY;
          }
          if (ruleCode == 2)
          {
              rule = BCConstants.RULE_DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN;
          }

          if (ruleCode == 5)
          {
              rule = BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY;
          }

          if (ruleCode == 6)
          {
              rule = BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS;
          }

          if (ruleCode == 3)
          {

              rule = BCConstants.RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED;
          }

          if (ruleCode == 4)
          {
              rule = BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER;
          }
          return rule;
      }

      /// <summary>
      /// Compares case-insensitively: "Wireless" gives TYPE_WIRELESS. Text that matches no keyword
      /// comes back unchanged, and null throws.
      /// </summary>
      public String getType(String str)
      {
          if ("wired".Equals(str.ToLower()))
          {
              str = BCConstants.TYPE_WIRED;
          }
          if ("wireless".Equals(str.ToLower()))
          {
              str = BCConstants.TYPE_WIRELESS;
          }
          if ("modem".Equals(str.ToLower()))
          {
              str = BCConstants.TYPE_MODEM;
          }
          if ("mobile data card".Equals(str.ToLower()))
          {
              str = BCConstants.TYPE_MOBILE_DATA_CARD;
          }
          return str;
      }



      /// <summary>
      /// Sets type and category on rows whose AdapterName equals deviceName exactly; no matching
      /// row means no change. Failures are swallowed.
      /// </summary>
      public void updateAdapters(string deviceName, string aType, string aCategory)
      {
          try
          {
              string sql = "update BC_SYSTEM_ADAPTER_LIST set AdapterType = '" + SqlText(aType) + "'," +
                  "AdapterCategory = '" + SqlText(aCategory) + "' where AdapterName = '" + SqlText(deviceName) + "'";
              BCDBUtils db = new BCDBUtils();
              db.ExecuteUpdateQuery(sql);
              db.ReleaseDBConnection();
          }
          catch (Exception ex)
          {
          }
      }

      /// <summary>
      /// Doubles single quotes so values stay inside SQL string literals: "Bob's NIC" becomes
      /// "Bob''s NIC"; null becomes "".
      /// </summary>
      private static string SqlText(string value)
      {
          return value == null ? "" : value.Replace("'", "''");
      }



      /// <summary>
      /// Same pattern as getType for categories: "Primary" gives CATEGORY_PRIMARY, and unknown text
      /// passes through unchanged.
      /// </summary>
      public string getCategory(string str)
      {
          if ("disabled".Equals(str.ToLower()))
          {
              str = BCConstants.CATEGORY_DISABLE;
          }
          if ("primary".Equals(str.ToLower()))
          {
              str = BCConstants.CATEGORY_PRIMARY;
          }
          if ("secondary".Equals(str.ToLower()))
          {
              str = BCConstants.CATEGORY_SECONDARY;
          }
          if ("third".Equals(str.ToLower()))
          {
              str = BCConstants.CATEGORY_THIRD;
          }
          if ("whitelist".Equals(str.ToLower()))
          {
              str = BCConstants.CATEGORY_WHITELIST;
          }

          return str;
      }        
      
      /// <summary>
      /// Posts data to hostname with no port, then turns the result into status fields and a return
      /// text: "Success", "Don't have any policy to apply.", the server's error message, or a
      /// connection-error text. Replies that do not start with "Exception" still go to
      /// readServerResponse; non-XML ones such as "Already in execution." fail to load and end with
      /// Msg "Server returned an error".
      /// </summary>
      public String SendAndReceive(string data,string hostname)
      {
          try
          {
              String res = sendHttpSPostRequest(hostname, "", data);
              if (!res.StartsWith("Exception"))
              {

                  #region change 03-10-12
                  // profileid and pkey were just reloaded by sendHttpSPostRequest, so this tests
                  // the values stored in the config file.
                  if (String.IsNullOrEmpty(profileid) || (String.IsNullOrEmpty(pkey)))
                  {
                              addp = true;
                              Msg = "ProfileID and profilekey should not be empty.";
                              isConnected = false;
                              isRegistered = false;
                              removeStation = false;
                              
                  }
                  else
                  {
                          readServerResponse(res);
                  }
                  #endregion

                  // Msg stays null only when readServerResponse ran without error and got no
                  // errormessage command.
                  if (Msg == null)
                  {
                      statuS = "Will send request shortly...";
                      isConnected = true;
                      isRegistered = true;
                  }
                  else if (Msg.Equals("ProfileID and profilekey should not be empty."))
                  {
                      addp = true;
                      isConnected = true;
                      isRegistered = false;
                      statuS = Msg;

                  }
                  else
                  {
                      addp = true;

                      isConnected = true;
                      isRegistered = false;
                      statuS = Msg;
                  }

                  // removeStation is not cleared at the start of this method; only the early
                  // returns in sendHttpSPostRequest and the empty-profile branch above reset it,
                  // so once set it keeps this branch active on later calls.
                  if (removeStation == true)
                  {
                      addp = true;
                      //@@profile details removed
                      statuS = "Agent is not registered.";
                      isConnected = false;
                      isRegistered = false;
                      Msg = statuS;
                  }

                  if (String.IsNullOrEmpty(Msg))
                  {
                      // Without a policyInfo command in the reply, addp keeps its value and the
                      // caller gets the no-policy text instead of "Success".
                      if (String.IsNullOrEmpty(PolicyInfo))
                      {
                          return "Don't have any policy to apply.";
                      }
                          // The only place addp returns to false, so the password is sent until a
                          // reply with a policy arrives.
                          addp = false;
                          PolicyInfo = "";
                          return "Success";
                     
                  }
                  else
                  {
                      addp = true;
                      return Msg;
                  }

              }
              else
              {
                  addp = true;
                  // Example: "Exception - The remote server returned an error: (500)..." matches,
                  // so the agent counts as reachable but not registered.
                  if (res.ToLower().IndexOf("server returned") > 0)
                  {
                      isConnected = true;
                      // Removes the first 11 characters, "Exception -", leaving the message with a
                      // leading space, so the IndexOf tests below find matches at positions above
                      // 0.
                      res = res.Remove(0, 11);
                      statuS = "Server returned an error.";
                      res = statuS;
                  }
                  else
                  {
                      isConnected = false;
                      res = res.Remove(0, 11);
                      statuS = res;
                     
                      // "Object reference not set..." comes from a NullReferenceException; "able
                      // to connect" matches both "Unable to connect to the remote server" and this
                      // class's own "Unable to connect to server."
                      if (res.ToLower().IndexOf("reference not set") > 0)
                      {
                          statuS = "Unable to connect to server.";
                      }
                      else if(res.ToLower().IndexOf("able to connect")>0)
                      {
                          statuS = "Unable to connect to remote server.";
                      }
                      else
                      {
                          statuS = "Server returned an error.";
                      }
                      res = statuS;
                      
                  }
                  isRegistered = false;
                  return res;
              }

          }
          catch (Exception ex)
          {
              return ex.Message;
          }
      }


      /// <summary>
      /// Builds the request from the settings already in memory, without reloading the config file.
      /// </summary>
      public String FirstGetConfigs()
      {
          String str = createXMLClientRequest();
          return str;
      }

      /// <summary>
      /// Reloads the config file and turns addp on when the profile id differs from the one held
      /// before the reload, ignoring case, so a changed profile sends the password. When no profile
      /// id was loaded before, nothing is compared.
      /// </summary>
      public String getConfigs()
      {
          try
          {
              string saveProfileId = profileid;

              initializeServerSettings();
              if (!String.IsNullOrEmpty(saveProfileId) && !saveProfileId.Equals(profileid, StringComparison.OrdinalIgnoreCase))
              {
                  addp = true;
              }
              String cl_request = createXMLClientRequest();
              return cl_request;
          }
          catch(Exception ex){
              return ex.Message;
          
          }
      }

      public string getlogDATA(int nol)
      {
          try
          {
              StringBuilder sb = new StringBuilder();
              if (System.IO.File.Exists(pathOftempLogFile))
              {
                  try{
                      System.IO.File.Delete(pathOftempLogFile);
                  }
                  catch
                  {
                  }
              }

             
          // Overwrite is true, so a temp copy the delete above could not remove is still replaced.
          System.IO.File.Copy(pathOfLogFile, pathOftempLogFile, true);
              

              ArrayList ary = new ArrayList();

              // The copy is read twice: once to count lines and once to collect them in reverse.
              int l = System.IO.File.ReadLines(pathOftempLogFile).Count();
              
              logLineCount = l;
              // Clamping means asking for more lines than exist returns the whole file.
              if (nol > l)
              {
                  nol = l;
              }
              try{
                  // LINQ Reverse buffers every line before yielding the last one first.
                  foreach (String s in System.IO.File.ReadLines(pathOftempLogFile).Reverse())
                      {

                          if (nol <= 0)
                              break;
                          nol--;
                          ary.Add(s + "<br/>");

                      }
              }
              catch
              {

              }
              ary.TrimToSize();
              // Restores the original top-to-bottom order after the reversed collection.
              ary.Reverse();
              foreach (String a in ary)
              {
                  sb.AppendLine(a);
              }


              ary.Clear();
              return sb.ToString();
          }
          catch (Exception ex)
          {
              return ex.ToString();
          }
      }
        
      /// <summary>
      /// Joins the status values into one string,
      /// "&lt;Status&gt;x;&lt;IsConnected&gt;True;&lt;IsRegistered&gt;False;&lt;RemoveStation&gt;False;&lt;uid&gt;u",
      /// and writes it with XmlSerializer. readSerialize splits on ';', so a status or uid
      /// containing ';' is cut short when read back. Returns the string, or an error text if the
      /// file could not be written.
      /// </summary>
      public string createSerialize(string stts, bool conne, bool regis, bool rs,string uid)
      {
          // A concurrent or re-entrant call returns this text instead of writing the file.
          if (checkForSerialization)
          {
              return "File is accessed by another object.";
          }

          checkForSerialization = true;

          String str = "";
          str = "<Status>" + stts;
          // bool.ToString gives "True" or "False", which Convert.ToBoolean in readSerialize parses
          // back.
          str = str + ";<IsConnected>" + conne.ToString();
          str = str + ";<IsRegistered>" + regis.ToString();
          str = str + ";<RemoveStation>" + rs.ToString();
          str = str + ";<uid>" + uid;

          serializedStatus = str;
          
          //Serialize object to a text file.
          try
          {
              // FileMode.CreateNew below throws if the file exists, so it is deleted first.
              if (System.IO.File.Exists(pathofSer))
              {
                  System.IO.File.Delete(pathofSer);
              }
              
              XmlSerializer SerializerObj = new XmlSerializer(typeof(String));

              Stream WriteFileStream = new FileStream(pathofSer,
                                      FileMode.CreateNew);

              //Serialize the object
              SerializerObj.Serialize(WriteFileStream, serializedStatus);

              //Cleanup
              WriteFileStream.Close();


              return serializedStatus;
          }
          catch (Exception ex)
          {
              return ex.Message;
          }
          finally
          {
              checkForSerialization = false;
          }

      }

      /// <summary>
      /// Reads the string written by createSerialize, splits it on ';' and takes the text after the
      /// first '&gt;' of each known tag. A missing or unreadable file leaves every out value at its
      /// default and UniqueId unchanged. It also sets the UniqueId field, which
      /// createXMLClientRequest relies on.
      /// </summary>
      public  void readSerialize(out string stts, out bool conne, out bool regis, out bool rs,out string idunique)
      {
          stts = "";
          conne = false;
          regis = false;
          rs = false;
          idunique = "";
          try
          {
              string st = "";

              bool cooo = false, reggg = false;
              string path = pathofSer;

              string str = "";
              XmlSerializer DeSerializerObj = new XmlSerializer(typeof(String));
              //Create the file stream to read the xml document.
              using (Stream ReadFileStream = new FileStream(path, FileMode.Open,
                                                            FileAccess.Read))
              {
                  //Read the file using the deserialize function.
                  str = (String)DeSerializerObj.Deserialize(ReadFileStream);
              }
              
              // A field that fails Convert.ToBoolean throws and ends the loop; stts, conne and
              // regis then stay at their defaults because they are only assigned after the loop,
              // while rs and the uid may already be set.
              foreach (var value in str.Split(';'))
              {
                  if (value.StartsWith("<Status>"))
                  {
                      st = value.Substring(value.IndexOf('>') + 1);
                  }
                  else if (value.StartsWith("<IsConnected>"))
                  {
                      cooo = Convert.ToBoolean(value.Substring(value.IndexOf('>') + 1));
                  }
                  else if (value.StartsWith("<IsRegistered>"))
                  {
                      reggg = Convert.ToBoolean(value.Substring(value.IndexOf('>') + 1));
                  }
                  else if (value.StartsWith("<RemoveStation>"))
                  {
                      rs = Convert.ToBoolean(value.Substring(value.IndexOf('>') + 1));
                  }

                  else if (value.StartsWith("<uid>"))
                  {
                      // Writes the instance field as well as the out value, so any caller
                      // refreshes UniqueId.
                      UniqueId = value.Substring(value.IndexOf('>') + 1);
                      idunique = UniqueId;
                  }
                   
                  
              }

              stts = st;
              conne =cooo;
              regis = reggg;

          }
          catch (Exception ex)
          {
          }
      }

  }
}
