/*
 * Runs the client side of a station's exchange with a management server. Settings are loaded from
 * a key=value config file, and a ClientRequest XML document describing the machine, its network
 * adapters and optionally its log is built. getConfigs and FirstGetConfigs build that request;
 * SendAndReceive posts it through sendHttpSPostRequest and hands the reply to readServerResponse,
 * which applies the ClientResponse commands to a Jet database, the in-memory app settings and this
 * object's status properties. Flags such as addp, createLOG, removeStation and PolicyInfo carry
 * state from one reply into the next request or result. Status is also kept between runs in a
 * small serialized text file, and profile credentials and passwords are written to the config file
 * encrypted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections;
using System.Configuration;
using System.Data.OleDb;
using System.Xml;
using csdlite;
using System.Net;
using Cryptlex;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Timers;
using System.ServiceProcess;

namespace BridgeChecker
{
    /// <summary>
    /// Holds the session state between calls: profile, host, connection flags and pending-command
    /// flags all live in fields, so one instance carries a station from request to response and
    /// into the next request.
    /// </summary>
    public class BCManager
    {
        /// <summary>
        /// Every file the class persists lives under one folder in the machine-wide application
        /// data directory; the mix of '/' and '\' separators in these paths is accepted by Windows
        /// file APIs.
        /// </summary>
        public static String pathOfAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
        /// <summary>
        /// Line-oriented key=value config file; initializeServerSettings reads it, while
        /// SaveTotxtfile and savePWD each rewrite it as a whole.
        /// </summary>
        public static String pathOfConfigFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker/bc_do_not_delete.txt";
        /// <summary>
        /// Jet database holding the adapter list, the mode settings and the admin password table;
        /// GetAdapters4Xml opens it directly, the other queries go through BCDBUtils.
        /// </summary>
        public static String pathOfDB = pathOfAppDataFolder + "/settings.mdb";
        /// <summary>
        /// Holds the status string written by createSerialize and parsed by readSerialize.
        /// </summary>
        public static String pathofSer = pathOfAppDataFolder + "\\serializedx.txt";
        /// <summary>
        /// Agent log whose tail getlogDATA sends; the temp file below is the copy it actually
        /// reads.
        /// </summary>
        public static String pathOfLogFile = pathOfAppDataFolder + "\\bclog.log";
        public static String pathOftempLogFile = pathOfAppDataFolder + "\\bclogtemp.log";
        private static TextWriter logger1 = null;
        private static bool LoggingEnaled1 = true;
        private System.Timers.Timer serverCaller = new System.Timers.Timer();
        /// <summary>
        /// CryptorEngine encrypts the values written to the config file; this class's own Encrypt
        /// and Decrypt are separate methods.
        /// </summary>
        private CryptorEngine CE = new CryptorEngine();
        // This process's app settings, writable in memory as the framework's are (Mono's are read-only).
        private static System.Collections.Specialized.NameValueCollection appSettings = new System.Collections.Specialized.NameValueCollection(ConfigurationSettings.AppSettings);

        public bool CheckForServer = true;
        /// <summary>
        /// Last result of sendHttpSPostRequest: either the server's reply body or an error or
        /// placeholder text.
        /// </summary>
        public string response = "";
        /// <summary>
        /// Default host, used when the decrypted profile id carries an empty host part or none at
        /// all.
        /// </summary>
        public string SHost = "https://manage.example";
        private Thread serverThread;
        public OleDbConnection myConnection;
        public bool removeStation = false;

        /// <summary>
        /// Re-entry guard for sendHttpSPostRequest; every return path inside the guarded block sets
        /// it back to false.
        /// </summary>
        public bool ISrunning = false;
        BridgeCheckerService.AdapterInfo adapterInfo = new BridgeCheckerService.AdapterInfo();
        CommonAdapterInfo requestInfo = new CommonAdapterInfo();
        /// <summary>
        /// Optional file whose PASSWORD line supplies the password sent in the request; its mere
        /// presence also forces the password element in.
        /// </summary>
        public static string pathOfTempFile = pathOfAppDataFolder + "\\inputparams.txt";
        /// <summary>
        /// Copy of the last status string built by createSerialize.
        /// </summary>
        public string serializedStatus = "";
        
        public TcpListener serverSocket;
        private TcpClient client;
        public bool isstart = false;
        public string tempstr;
        /// <summary>
        /// Set together with nooflines by an agentLogInfo command in readServerResponse;
        /// createXMLClientRequest then adds the log section once and clears both.
        /// </summary>
        public bool createLOG = false;

        /// <summary>
        /// Host read from the config file, but initializeServerSettings replaces it with the host
        /// embedded in the decrypted profile id whenever that line decrypts.
        /// </summary>
        public string serverhost
        {
            get;
            set;
        }
        public int serverport
        {
            get;
            set;
        }
        /// <summary>
        /// Profile id with any '-host' suffix stripped off.
        /// </summary>
        public string profileid
        {
            get;
            set;
        }

        public String pkey
        {
            get;
            set;
        }


        public Boolean isConnected { get; set; }
        public Boolean isRegistered { get; set; }

        /// <summary>
        /// Last message from the server or the parser; it stays null after a reply without errors,
        /// which SendAndReceive treats as success.
        /// </summary>
        public String Msg
        {
            get;
            set;
        }

        /// <summary>
        /// User-facing status text set by SendAndReceive, readServerResponse and SendCommand.
        /// </summary>
        public String statuS
        {
            get;
            set;
        }
        /// <summary>
        /// Set to 'got' by a policyInfo command, and cleared when SendAndReceive returns Success.
        /// </summary>
        public String PolicyInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Id assigned by the server's uniqueId command; readSerialize also restores it from the
        /// serialized status file.
        /// </summary>
        public String UniqueId
        {
            get;
            set;
        }
        /// <summary>
        /// When true, createXMLClientRequest includes the password element. It is set on config
        /// changes, errors, removeStation and the temp password file, and cleared only when
        /// SendAndReceive returns Success.
        /// </summary>
        public bool addp = false;
        /// <summary>
        /// Loads serverhost, serverport, profileid and pkey from the config file by line prefix,
        /// decrypting the two credentials with Decrypt. Each value is the text after the first '=',
        /// so an '=' inside a value is kept. Any exception stops the loop, keeps the values read so
        /// far and leaves its message in tempstr.
        /// </summary>
        public void initializeServerSettings()
        {
            try
            {
                string[] arrayText = File.ReadAllLines(pathOfConfigFile);
                foreach (String line in arrayText)
                {
                    if (line.Length > 0)
                    {
                        if (line.StartsWith("serverhost"))
                        {
                            serverhost = line.Substring(line.IndexOf("=") + 1);
                        }
                        else if (line.StartsWith("serverport"))
                        {
                            String value = line.Substring(line.IndexOf("=") + 1);
                            if (!string.IsNullOrEmpty(value))
                            {
                                // A non-numeric port throws FormatException here, which ends the
                                // loop and leaves the later lines unread.
                                serverport = Convert.ToInt32(value);
                            }
                        }
                        else if (line.StartsWith("profileid"))
                        {
                            // An empty value is stored as it is and skips decryption.
                            if (line.Substring(line.IndexOf("=") + 1) == "")
                            {
                                profileid = line.Substring(line.IndexOf("=") + 1);
                            }
                            else
                            {
                                profileid = Decrypt(line.Substring(line.IndexOf("=") + 1), true);

                                // The decrypted id may carry a host after its first '-':
                                // 'P1-delta' gives profileid P1 and the fixed delta host, 'P1-'
                                // gives P1 and SHost, and any other suffix becomes the host
                                // itself. IndexOf > 0 sends a '-' at position 0 to the else
                                // branch.
                                if (profileid.IndexOf('-') > 0)
                                {
                                    string profileHost = profileid;
                                    profileid = profileid.Substring(0, profileid.IndexOf('-'));
                                    profileHost = profileHost.Remove(0, profileHost.IndexOf('-') + 1);
                                    serverhost = profileHost;
                                    if (profileHost == "")
                                    {
                                        serverhost = SHost;
                                    }
                                    else if (profileHost.ToLower() == "delta")
                                    {
                                        serverhost = "http://delta.example";
                                    }
                                    else
                                    {
                                        serverhost = profileHost;
                                    }
                                }
                                else
                                {
                                    // Here IndexOf is -1 or 0. At -1 Substring throws and the
                                    // catch keeps the whole id; at 0 the id becomes an empty
                                    // string. Since both branches assign serverhost, a decryptable
                                    // profileid line decides the host whatever the serverhost line
                                    // said.
                                    try
                                    {
                                        profileid = profileid.Substring(0, profileid.IndexOf('-'));
                                    }
                                    catch { }
                                    serverhost = SHost;
                                }
                            }
                        }
                        else if (line.StartsWith("pkey"))
                        {
                            if(line.Substring(line.IndexOf("=") + 1)=="")
                            {
                                pkey = line.Substring(line.IndexOf("=") + 1);
                            }
                            else
                            {
                            // A value that is not Base64, or does not decrypt, throws; the outer
                            // catch then stops reading and keeps the values set so far.
                            pkey = Decrypt(line.Substring(line.IndexOf("=") + 1), true);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only the message is kept; callers see no exception, just possibly empty
                // settings.
                tempstr = ex.Message;
            }

        }


        /// <summary>
        /// Sends a custom control code to the BridgeCheckerservice Windows service, but only while
        /// it reports Running; otherwise statuS records that the service is not running.
        /// </summary>
        private void SendCommand(int command)
        {
            ServiceController bcService = new ServiceController("BridgeCheckerservice");
            if (bcService.Status == ServiceControllerStatus.Running)
            {
                bcService.ExecuteCommand(command);
            }
            else
            {
                statuS = "Settings saved but BrdigeChecker service is not running...";
            }
        }



        //For encrypt decrypt of profile id and profile key //
        public string Encrypt(string toEncrypt, bool useHashing)
        {
            // Encrypts UTF-8 text with TripleDES in ECB mode with PKCS7 padding and returns
            // Base64; only Decrypt with the same useHashing flag reverses it. Output follows the
            // 8-byte block: 5 input bytes pad to 8 and give 12 Base64 characters, and 8 bytes pad
            // to 16 and give 24.
            byte[] keyArray;

            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

            System.Configuration.AppSettingsReader settingsReader = new AppSettingsReader();

            string key = "ENCRYPTION_KEY";

            // With hashing, MD5 turns the key string into exactly 16 bytes, a valid two-key
            // TripleDES key; without it the raw UTF-8 bytes must already be 16 or 24 bytes long,
            // or setting tdes.Key throws.
            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        public string Decrypt(string cipherString, bool useHashing)
        {
            byte[] keyArray;
            // Reverses Encrypt. The input must be Base64, or FromBase64String throws
            // FormatException, and it must come from the same key and hashing flag, or the padding
            // check in TransformFinalBlock typically fails with a CryptographicException. Both
            // exceptions reach the caller.
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);

            System.Configuration.AppSettingsReader settingsReader = new AppSettingsReader();

            string key = "ENCRYPTION_KEY";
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
            tdes.Mode = System.Security.Cryptography.CipherMode.ECB;
            //padding mode(if any extra byte added)

            tdes.Padding = PaddingMode.PKCS7;


            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            // The bytes are read back as UTF-8, the encoding Encrypt used on the way in.
            return Encoding.UTF8.GetString(resultArray);
        }

        // To save settings ...
        public void savePWD(string pwd)
        {
            // The password is encrypted with CryptorEngine, not with this class's Encrypt, before
            // it reaches the file on a passW line.
            string encryptedPwd = CE.Encrypt(pwd, true);

            try
            {
                if (!System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MireTor\\BridgeChecker"))
                {
                    System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MireTor\\BridgeChecker");
                }

                // The other settings in the file are written back, so only the password line changes.
                string[] otherLines = File.Exists(pathOfConfigFile) ? File.ReadAllLines(pathOfConfigFile).Where(line => !line.StartsWith("passW=")).ToArray() : new string[0];
                // The old lines are read before this writer opens the file, because opening it
                // truncates the file.
                TextWriter tw = new StreamWriter(pathOfConfigFile);

                foreach (string line in otherLines)
                {
                    tw.WriteLine(line);
                }
                // passW always goes last, and every earlier passW line was filtered out, so the
                // file holds exactly one.
                tw.WriteLine("passW=" + encryptedPwd);
                tw.Close();


            }
            catch
            {

            }
        }
        /// <summary>
        /// Replaces the config file with stationid, serverhost, profileid and pkey lines and
        /// updates the in-memory profile fields. No other line is carried over, including the passW
        /// line written by savePWD. The stationid value found in the old file is reused both as
        /// stationid and as serverhost.
        /// </summary>
        public string SaveTotxtfile(string profileId, string profileKey)
        {
            addp = true;

            String pport = "";

            // Both credentials go to the file encrypted with CryptorEngine;
            // initializeServerSettings decrypts them later with this class's Decrypt.
            string profileForDB = CE.Encrypt(profileId, true);
            string profileKeyForDB = CE.Encrypt(profileKey, true);
            String sHostL = "";
            try
            {
                string[] arrayText = File.ReadAllLines(pathOfConfigFile);
                foreach (String line in arrayText)
                {
                    // Only the first stationid line counts; a missing or unreadable file leaves
                    // sHostL empty, so serverhost is written empty too.
                    if (line.Length > 0 && line.StartsWith("stationid"))
                    {
                        sHostL = line.Substring(line.IndexOf("=") + 1);
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {

            }
            try
            {
                if (!System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MireTor\\BridgeChecker"))
                {
                    System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MireTor\\BridgeChecker");
                }

                TextWriter tw = new StreamWriter(pathOfConfigFile);
                serverhost = sHostL;
                if (!string.IsNullOrEmpty(pport))
                {
                    serverport = Convert.ToInt32(pport);
                }
                if (!(string.IsNullOrEmpty(profileid)) && !profileid.Equals(profileForDB))
                {
                    addp = true;
                }
                // The plain values, as initializeServerSettings reads them back from the file.
                profileid = profileId.Split('-')[0];
                pkey = profileKey;
                // Line order matters to initializeServerSettings: profileid comes after
                // serverhost, so a host embedded in the decrypted profile id replaces this
                // serverhost value on the next read.
                tw.WriteLine("stationid=" + sHostL);

                tw.WriteLine("serverhost=" + serverhost);
                if (!(string.IsNullOrEmpty(pport)))
                {
                    tw.WriteLine("serverport=" + pport);
                }

                tw.WriteLine("profileid=" + profileForDB);
                tw.WriteLine("pkey=" + profileKeyForDB);
                tw.Close();
                return "Configuration information saved.";
            }
            catch (System.Exception ex)
            {
                // The caller only ever sees one of these two fixed texts, never the exception
                // itself.
                return "Sorry! unable to save settings. Plz try later.";
            }
        }
        /// <summary>
        /// Looks up a value named DeviceId, ignoring case, among rkey's values and returns its
        /// text, or an empty string when there is none. A failure, such as a null rkey, makes
        /// CreateFromKeys create the registry key with an empty DeviceID, and the method still
        /// returns empty.
        /// </summary>
        public String getDeviceId(RegistryKey rkey)
        {
            try
            {
                String[] keys = rkey.GetValueNames();
                String devicid = "";
                foreach (String tempkey in keys)
                {
                    if (tempkey.Equals("DeviceId", StringComparison.OrdinalIgnoreCase))
                    {
                        devicid = rkey.GetValue(tempkey).ToString();
                        break;
                    }
                }

                return devicid;
            }
            catch(Exception ex)
            {
                CreateFromKeys();
                return "";
            }
        }
        /// <summary>
        /// Creates HKCU SOFTWARE\BridgeChecker if it is missing and sets its DeviceID value to an
        /// empty string, a name getDeviceId's case-insensitive match finds. All registry errors,
        /// such as missing write access, are swallowed.
        /// </summary>
        public void CreateFromKeys()
        {
            try
            {
                Microsoft.Win32.RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
                softwareKey.CreateSubKey("BridgeChecker");
                softwareKey.OpenSubKey("BridgeChecker", true);
                Microsoft.Win32.RegistryKey bridgeCheckerKey = Registry.CurrentUser.OpenSubKey("SOFTWARE", true).OpenSubKey("BridgeChecker", true);
                WriteToKeys(bridgeCheckerKey, "DeviceID", "");
                bridgeCheckerKey.Close();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Writes a string value; a null rkey is replaced by the same HKCU SOFTWARE\BridgeChecker
        /// key opened for writing. Failures are swallowed, so the caller cannot tell whether the
        /// write happened.
        /// </summary>
        public void WriteToKeys(RegistryKey rkey, string key, string value)
        {
            try
            {
                if (rkey == null)
                {
                    rkey = Registry.CurrentUser.OpenSubKey("SOFTWARE", true).OpenSubKey("BridgeChecker", true);
                }
                rkey.SetValue(key, value);
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Records the alldisabled flag as '1' or '0' in the process-local appSettings copy only;
        /// nothing is written to a configuration file.
        /// </summary>
        public void setConfig(bool variable)
        {
            if (variable)
            {
                appSettings.Set("alldisabled", "1");
            }
            else if (!variable)
            {
                appSettings.Set("alldisabled", "0");
            }
        }
        /// <summary>
        /// Null or empty input is ignored, so this method never clears the stored password.
        /// </summary>
        public void setConfigPassword(string variable)
        {
            if (!string.IsNullOrEmpty(variable))
            {
                appSettings.Set("password", variable);
            }
        }

        #region XML Request
        /// <summary>
        /// Builds the ClientRequest XML from the profile, OS caption, Ethernet MAC, BIOS serial,
        /// UniqueId, the optional password, the adapter rows, a fixed CommandStatus block and, on
        /// request, the log tail. It returns the document text, or an empty string on any failure,
        /// which sendHttpSPostRequest answers without sending anything.
        /// </summary>
        public string createXMLClientRequest()
        {
            try
            {
                //create the object
                requestInfo.ProfileId = profileid;
                requestInfo.ProfileKey = pkey;
                requestInfo.SystemName = Environment.MachineName;

                // Only the first Win32_OperatingSystem Caption is used; with no instance os stays
                // empty.
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");

                string os = String.Empty;

                foreach (ManagementObject managementObject in mos.Get())
                {
                    os = managementObject["Caption"].ToString();
                    break;
                }
                requestInfo.SystemType = os;
                requestInfo.CommandStatus = "success";

                // The 'ethernet' selector yields the MAC of the last Ethernet-type adapter found,
                // or no value when there is none.
                requestInfo.MACAddress = getHostMacAddress("ethernet");
                string biosSerialNumber = string.Empty;
                try
                {
                    string stts;
                    bool conne, regis, rs;
                    string uid;
                    // Called for its side effect: readSerialize sets UniqueId from the saved
                    // status file, which fills the uniqueId element below. Its out values are
                    // discarded.
                    readSerialize(out stts, out conne, out regis, out rs, out uid);

                }
                catch (Exception exd)
                {
                }
                ManagementClass MyBios = new ManagementClass("win32_BIOS");
                // The first BIOS serial number becomes DeviceId; a null SerialNumber throws here,
                // and the general catch then returns an empty request.
                foreach (ManagementObject MO in MyBios.GetInstances()) { biosSerialNumber = MO.Properties["SerialNumber"].Value.ToString(); break; }

                String pwdstr = null;
                    // A temp input file takes priority: its last PASSWORD line wins, an empty
                    // result falls back to BCConstants.DEFAULT_PASSWORD, the value is copied into
                    // appSettings, and addp is set so it is sent. A PASSWORD line without '='
                    // yields the whole line, because IndexOf -1 plus 1 is 0. Without the file, the
                    // appSettings password is used, again defaulted when empty.
                    if (File.Exists(pathOfTempFile))
                    {
                        addp = true;
                        string[] arrayText = File.ReadAllLines(pathOfTempFile);
                        foreach (String line in arrayText)
                        {
                            if (line.Length > 0 && line.StartsWith("PASSWORD"))
                            {
                                pwdstr = line.Substring(line.IndexOf("=") + 1);
                            }
                        }
                        if (string.IsNullOrEmpty(pwdstr)) { pwdstr = BCConstants.DEFAULT_PASSWORD; }
                        appSettings.Set("password", pwdstr);
                    }
                    else
                    {
                        pwdstr = appSettings.Get("password");
                    }
                    if (string.IsNullOrEmpty(pwdstr)) { pwdstr = BCConstants.DEFAULT_PASSWORD; }
                    appSettings.Set("password", pwdstr);

                //Creating the XML document
                XmlDocument doc = new XmlDocument();
                //Creating the XML declaration part
                //<xml version="1.0" encoding="UTF-8">
                XmlNode node = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.AppendChild(node);
                //Creating the other nodes
                XmlNode parent_node = doc.CreateElement("ClientRequest");
                doc.AppendChild(parent_node);

                // Each element is created once; Adapter and Command are filled repeatedly and
                // cloned, so only their clones appear in the document.
                XmlElement ProfileId = doc.CreateElement("ProfileId");
                XmlElement ProfileKey = doc.CreateElement("ProfileKey");
                XmlElement SystemName = doc.CreateElement("SystemName");
                XmlElement SystemType = doc.CreateElement("SystemType");
                XmlElement MACAddress = doc.CreateElement("MACAddress");
                XmlElement DeviceId = doc.CreateElement("DeviceId");
                XmlElement uniqueId = doc.CreateElement("uniqueId");
                XmlElement SystemAdapters = doc.CreateElement("SystemAdapters");
                XmlElement Adapter = doc.CreateElement("Adapter");
                XmlElement DisplayName = doc.CreateElement("DisplayName");
                XmlElement DeviceName = doc.CreateElement("DeviceName");
                XmlElement Status = doc.CreateElement("Status");
                XmlElement Category = doc.CreateElement("Category");
                XmlElement Type = doc.CreateElement("Type");
                XmlElement Mac = doc.CreateElement("Mac");
                XmlElement CommandStatus = doc.CreateElement("CommandStatus");
                XmlElement Command = doc.CreateElement("Command");
                XmlElement status = doc.CreateElement("status");
                XmlElement Params = doc.CreateElement("Params");
                XmlElement Param = doc.CreateElement("Param");
                XmlElement name = doc.CreateElement("name");
                XmlElement value1 = doc.CreateElement("value");
                XmlElement password = doc.CreateElement("password");
                XmlElement stationLogData = doc.CreateElement("stationLogData");
                XmlElement logData = doc.CreateElement("logData");

                XmlElement logLines = doc.CreateElement("logLines");

                // Child order under ClientRequest is ProfileId, ProfileKey, SystemName,
                // SystemType, MACAddress, DeviceId, uniqueId, the optional password,
                // SystemAdapters, CommandStatus and the optional stationLogData.
                parent_node.AppendChild(ProfileId);
                    ProfileId.InnerText = requestInfo.ProfileId;
                    parent_node.AppendChild(ProfileKey);
                    ProfileKey.InnerText = requestInfo.ProfileKey;
                    parent_node.AppendChild(SystemName);
                    SystemName.InnerText = Environment.MachineName;
                    parent_node.AppendChild(SystemType);
                    SystemType.InnerText = os;
                    parent_node.AppendChild(MACAddress);
                    MACAddress.InnerText = getHostMacAddress("ethernet");
                    parent_node.AppendChild(DeviceId);
                    DeviceId.InnerText = biosSerialNumber;
                parent_node.AppendChild(uniqueId);
                uniqueId.InnerText = UniqueId;
                // The plain password is only included when addp is set.
                if (addp)
                {
                    parent_node.AppendChild(password);
                    password.InnerText = pwdstr;
                }
                parent_node.AppendChild(SystemAdapters);
                // Adds one cloned Adapter per database row; a database failure propagates to the
                // catch blocks below and yields an empty request.
                GetAdapters4Xml(SystemAdapters, Adapter, DisplayName, DeviceName, Status, Category, Type, Mac);
                parent_node.AppendChild(CommandStatus);
                Command.AppendChild(status);
                Command.AppendChild(Params);
                Params.AppendChild(Param);
                Param.AppendChild(name);
                Param.AppendChild(value1);
                // One Command clone per operation goes into CommandStatus. Because name and value1
                // are shared and assigned only for two operations, adapterInfo's clone has empty
                // name and value, policyInfo's has policyName and BCMode_Policy_1, and
                // removeStation's has stationMAC and the Ethernet MAC.
                String[] operation = { "adapterInfo", "policyInfo", "removeStation" };
                foreach (String commandName in operation)
                {
                    Command.SetAttribute("name", commandName);
                    status.InnerText = "success";
                    if (commandName == "policyInfo")
                    {
                        name.InnerText = "policyName";
                        value1.InnerText = "BCMode_Policy_1";
                    }
                    else if (commandName == "removeStation")
                    {
                        name.InnerText = "stationMAC";
                        value1.InnerText = getHostMacAddress("ethernet");

                    }

                    CommandStatus.AppendChild(Command.Clone());
                }
                try
                {
                    // When the last reply asked for log lines, the last nooflines lines of the log
                    // go in a CDATA block wrapped in p tags. A count Convert.ToInt16 cannot parse
                    // throws after logLines is attached; the empty catch keeps the request, with
                    // an empty logData.
                    if (createLOG)
                    {
                          parent_node.AppendChild(stationLogData);
                        stationLogData.AppendChild(logLines);
                        logLines.InnerText = nooflines;
                        stationLogData.AppendChild(logData);
                        XmlCDataSection Data = doc.CreateCDataSection("<p>" + getlogDATA(Convert.ToInt16(nooflines)) + "</p>");
                        logData.AppendChild(Data);
                    }
                }
                catch
                { }
                // Reset on every build, so the log is sent with only one request per agentLogInfo
                // command, whether or not it was added.
                createLOG = false;
                nooflines = "0";
                return doc.OuterXml;
            }
            catch (IOException ex)
            {
                // An empty string means no request; sendHttpSPostRequest returns early on empty
                // data.
                return "";
            }
            catch (Exception ex)
            {
                // No request is sent on an empty one, as for an IOException above.
                Logger.LogError("Unable to create client request: " + ex.Message);
                return "";
            }
        }
        #endregion


        #region MACaddress
        //To fetch Mac addresss
        public string getHostMacAddress(string adapterName)
        {
            // Scans WMI network adapters that are not made by Microsoft and whose PNPDeviceID does
            // not start with ROOT and a backslash. 'ethernet' selects by adapter type through
            // GetTypeOfAdapter, and any other argument selects by exact adapter Name. In both
            // cases the last match in enumeration order wins; the result is empty when nothing
            // matches and null when the matched adapter has no MACAddress.
            string mac = "", aName = "", adapterType = "";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter WHERE Manufacturer != 'Microsoft' AND NOT PNPDeviceID LIKE 'ROOT\\\\%'");
            ManagementObjectCollection collection = searcher.Get();
            ArrayList adapters = new ArrayList();
            foreach (ManagementObject obj in collection)
            {
                aName = (string)obj["Name"];
                adapterType = GetTypeOfAdapter(aName);
                if ("ethernet".Equals(adapterName))
                {
                    // IndexOf > 0 suffices because the type returned for Ethernet adapters starts
                    // with 'E', which puts 'thernet' at index 1.
                    if (adapterType.ToLower().IndexOf("thernet") > 0)
                    {
                        mac = (string)obj["MACAddress"];
                    }
                }
                else
                {
                    if (adapterName.Equals(aName))
                    {
                        mac = (string)obj["MACAddress"];
                    }
                }
            }
            return mac;
        }

        /// <summary>
        /// Finds the NetworkInterface whose Description equals the adapter name, ignoring case, and
        /// returns its NetworkInterfaceType name when that contains 'thernet' or 'less', for
        /// example Ethernet or Wireless80211. With no matching interface it guesses from words in
        /// the name: 'Intel Wireless' gives Wireless, and a name with none of the words gives an
        /// empty string. Other matched types, such as Ppp, are returned as they are.
        /// </summary>
        public string GetTypeOfAdapter(string AdapterName)
        {
            string networkType = "";

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in nics)
            {
                string description = adapter.Description;

                String interfaceType = adapter.NetworkInterfaceType.ToString();
                if (description.ToLower() == AdapterName.ToLower())
                {
                    networkType = interfaceType;
                    break;
                }

            }

            if (networkType.ToLower().IndexOf("thernet") > 0)
                return networkType;
            else if (networkType.IndexOf("less") > 0)
                return networkType;
            else if (networkType == "")
                if (AdapterName.ToLower().IndexOf("mobile") >= 0)
                    return "Mobile";
                else if (AdapterName.ToLower().IndexOf("modem") >= 0)
                    return "Modem";
                else if (AdapterName.ToLower().IndexOf("wireless") >= 0)
                    return "Wireless";
                else if (AdapterName.ToLower().IndexOf("thernet") >= 0)
                    return "Ethernet";
                else
                    return networkType;
            else
                return networkType;
        }
        #endregion


        /// <summary>
        /// Reads every row of BC_SYSTEM_ADAPTER_LIST, fills the shared child elements for each and
        /// appends a clone of adapter to systemAdapters. Appending a child that is already under
        /// adapter moves it to the end, so every clone keeps the order DisplayName, DeviceName,
        /// Category, Type, Status, Mac. Exceptions propagate to createXMLClientRequest.
        /// </summary>
        private void GetAdapters4Xml(XmlElement systemAdapters, XmlElement adapter, XmlElement displayName, XmlElement deviceName, XmlElement status, XmlElement category, XmlElement type, XmlElement mac)
        {

            myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");

            myConnection.Open();
            OleDbCommand myCommand = new OleDbCommand("SELECT * FROM BC_SYSTEM_ADAPTER_LIST", myConnection);
            OleDbDataReader reader = myCommand.ExecuteReader();
            while (reader.Read())
            {
                adapter.AppendChild(displayName);
                // DisplayName and DeviceName both carry AdapterName; readServerResponse later
                // matches rows back by comparing DeviceName with AdapterName.
                displayName.InnerText = reader["AdapterName"].ToString();
                adapter.AppendChild(deviceName);
                deviceName.InnerText = reader["AdapterName"].ToString();
                adapter.AppendChild(category);
                category.InnerText = reader["AdapterCategory"].ToString();
                adapter.AppendChild(type);
                type.InnerText = reader["AdapterType"].ToString();
                string deviceID = reader["DeviceID"].ToString();
                // Dial-up types, mobile data card and modem, take their status from CSDial's
                // entryIsActive on the adapter name; all others take it from WMI's
                // NetConnectionStatus through GetConnectionstatusByAdaptername.
                if (reader["AdapterType"].ToString().ToLower().Equals("mobile data card") || reader["AdapterType"].ToString().ToLower().Equals("modem"))
                {
                    CSDial cs = new CSDial();
                    bool isActive = cs.entryIsActive(reader["AdapterName"].ToString());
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
                    status.InnerText = GetConnectionstatusByAdaptername(reader["AdapterName"].ToString(), deviceID);
                }
                adapter.AppendChild(mac);
                // The MAC is looked up by exact WMI adapter Name, so a row whose name differs from
                // WMI's gets no Mac text.
                mac.InnerText = getHostMacAddress(reader["AdapterName"].ToString());
                systemAdapters.AppendChild(adapter.Clone());
            }
            reader.Close();
            myConnection.Close();
        }
        /// <summary>
        /// Maps the numeric NetConnectionStatus text from BCUtils to the Win32_NetworkAdapter
        /// labels for 0 to 12; for example '7' becomes Media disconnected. Any other text,
        /// including an empty one, yields an empty status.
        /// </summary>
        public string GetConnectionstatusByAdaptername(String adapterName, String deviceID)
        {

            String NetConnectionStatus = "";
            String status = "";
            NetConnectionStatus = BCUtils.getAdapterNetConnectionStatus(adapterName, deviceID);
            if (NetConnectionStatus.Equals("0"))
            {
                status = "Disconnected";
            }
            else if (NetConnectionStatus.Equals("1"))
            {
                status = "Connecting";
            }
            else if (NetConnectionStatus.Equals("2"))
            {
                status = "Connected";
            }
            else if (NetConnectionStatus.Equals("3"))
            {
                status = "Disconnecting";
            }
            else if (NetConnectionStatus.Equals("4"))
            {
                status = "Hardware not present";
            }
            else if (NetConnectionStatus.Equals("5"))
            {
                status = "Hardware disabled";
            }
            else if (NetConnectionStatus.Equals("6"))
            {
                status = "Hardware malfunction";
            }
            else if (NetConnectionStatus.Equals("7"))
            {
                status = "Media disconnected";
            }
            else if (NetConnectionStatus.Equals("8"))
            {
                status = "Authenticating";
            }
            else if (NetConnectionStatus.Equals("9"))
            {
                status = "Authentication succeeded";
            }
            else if (NetConnectionStatus.Equals("10"))
            {
                status = "Authentication failed";
            }
            else if (NetConnectionStatus.Equals("11"))
            {
                status = "Invalid address";
            }
            else if (NetConnectionStatus.Equals("12"))
            {
                status = "Credentials required";
            }

            return status;
        }
        #region HttpWebRequest
        /// <summary>
        /// POSTs the request XML to the /rest/client path of the given host and returns the reply
        /// body, or a text describing why nothing was sent or what failed. Failures come back as
        /// 'Exception - ' plus a message, the prefix SendAndReceive tests for. A call made while
        /// another is running returns at once without sending.
        /// </summary>
        public string sendHttpSPostRequest(string serverHost, string serverPort, string data)
        {
            if (!ISrunning)
            {
                ISrunning = true;
                try
                {
                    // Settings are reloaded from the config file on every send, so profileid, pkey
                    // and serverhost reflect the latest file. The empty check uses the serverhost
                    // property, while the URL below is built from the serverHost argument.
                    initializeServerSettings();
                    if (String.IsNullOrEmpty(serverhost))
                    {
                        isConnected = false;
                        isRegistered = false;
                        ISrunning = false;
                        removeStation = false;
                        response = "Exception - Unable to connect to server.";
                        return "Exception - Unable to connect to server.";
                    }
                    // Empty data, as produced when createXMLClientRequest fails, returns a
                    // placeholder message without touching the connection flags.
                    if (string.IsNullOrEmpty(data))
                    {
                        ISrunning = false;
                        response = "IN send https - Will send request shortly....";
                        return response;
                    }
                    String url = "";
                    // An empty or '0' port is left out: host H with port '8443' gives
                    // H:8443/rest/client, and with port '' gives H/rest/client.
                    if (String.IsNullOrEmpty(serverPort) || "0".Equals(serverPort))
                    {
                        url = serverHost + "/rest/client";
                    }
                    else
                    {
                        url = serverHost + ":" + serverPort + "/rest/client";
                    }
                    if (String.IsNullOrEmpty(profileid) || String.IsNullOrEmpty(pkey))
                    {
                        ISrunning = false;
                        Msg = "ProfileID and profilekey should not be empty.";
                        removeStation = false;
                        return Msg;
                    }
                    // Allows TLS 1.0 through 1.2; ServicePointManager settings are process-wide,
                    // so this also affects every later request in the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                    ServicePointManager.Expect100Continue = true;

                      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
                   
                    request.Method = "POST";
                    request.KeepAlive = false;
                    request.ContentType = "application/xml";
                    byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(data);
                    // ContentLength is the UTF-8 byte count, not the character count, so non-ASCII
                    // text in the XML is sized correctly.
                    request.ContentLength = byteArray.Length;
                    using (var requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(byteArray, 0, byteArray.Length);

                    }



                    // GetResponse throws WebException for non-success HTTP statuses, and its 'The
                    // remote server returned an error' message is what SendAndReceive later
                    // detects.
                    HttpWebResponse HttpResponse = (HttpWebResponse)request.GetResponse();
                    // The reply body is decoded as code page 1252 regardless of any charset the
                    // server declares.
                    var encoding = System.Text.Encoding.GetEncoding(1252);
                    StreamReader reader = new StreamReader(HttpResponse.GetResponseStream(), encoding);
                    string responseText = reader.ReadToEnd();
                    HttpResponse.Close();
                    reader.Close();

                    // Any successful HTTP exchange marks the station connected and registered;
                    // SendAndReceive revises registration after reading the reply.
                    isConnected = true;
                    isRegistered = true;
                    ISrunning = false;
                    response = responseText;
                    return responseText;

                }

                catch (System.Exception ex)
                {

                    // Only a connect failure clears isConnected; other errors keep its previous
                    // value but always clear isRegistered.
                    if (ex.Message.ToLower().IndexOf("unable to connect") >= 0)
                    {
                        isConnected = false;
                    }
                    isRegistered = false;
                    ISrunning = false;
                    response = "Exception - " + ex.Message;
                    return "Exception - " + ex.Message;
                }
            }
            else
            { return "Already in execution."; }
        }
        #endregion

        #region Handle Xml response from server to client
        /// <summary>
        /// Applies each Command element under ClientResponse, dispatching on its name attribute.
        /// Msg starts null and stays null unless an errormessage command or a failure sets it. A
        /// failure part-way keeps the effects of the commands already applied and sets Msg to a
        /// fixed error text.
        /// </summary>
        public void readServerResponse(string doc)
        {
            try
            {
                Msg = null;
                createLOG  = false;
                // IndexOf is case-sensitive and needs an index above 0, so only lowercase
                // 'policyinfo' text after the first character resets all mode settings to '0'
                // before parsing.
                if (!string.IsNullOrEmpty(doc)&& doc.IndexOf("policyinfo")>0)
                {
                    string sqlQuery = "update BCMode_Settings set PROPERTY_VALUE = '0'";
                    BCDBUtils dbutils = new BCDBUtils();
                    dbutils.ExecuteUpdateQuery(sqlQuery);
                    
                }
                XmlDocument xmlDoc = new XmlDocument();
                // Non-XML input, such as a plain message text, throws here and ends in the catch
                // with Msg set.
                xmlDoc.LoadXml(doc);

                foreach (XmlNode node in xmlDoc.SelectNodes("//ClientResponse/Command"))
                {
                    // A Command without a name attribute throws NullReferenceException here, and
                    // the remaining commands are skipped.
                    if ("adapterInfo".Equals(node.Attributes["name"].Value))
                    {
                        // Adapters are read three levels down, Command then container then adapter
                        // then fields; each adapter node with children triggers one update keyed
                        // by DeviceName, with Type and Category mapped through getType and
                        // getCategory.
                        foreach (XmlNode node1 in node.ChildNodes)
                        {
                            if (node1.HasChildNodes)
                            {
                                foreach (XmlNode node2 in node1.ChildNodes)
                                {
                                    if (node2.HasChildNodes)
                                    {
                                        XmlNodeList list = node2.ChildNodes;
                                        string deviceName = "";
                                        string aType = "";
                                        string aCategory = "";
                                        foreach (XmlNode node3 in list)
                                        {
                                            try
                                            {
                                                if ("DeviceName".Equals(node3.Name))
                                                {
                                                    deviceName = node3.InnerText;
                                                }
                                                if ("Type".Equals(node3.Name))
                                                {
                                                    aType = getType(node3.InnerText);
                                                }
                                                if ("Category".Equals(node3.Name))
                                                {
                                                    aCategory = getCategory(node3.InnerText);
                                                }
                                            }
                                            catch (System.Exception ex)
                                            {
                                                //No need to add the adapters now
                                            }
                                        }
                                        // Runs even when DeviceName was missing, in which case the
                                        // update targets rows whose AdapterName is empty.
                                        updateAdapters(deviceName, aType, aCategory);
                                    }
                                }
                            }

                        }
                    }




                    if ("policyInfo".Equals(node.Attributes["name"].Value))
                    {
                        // All mode settings are first set to '0', and then each ruleCode found
                        // three levels down sets its mapped PROPERTY_TYPE row to '1', so only the
                        // listed rules end up enabled.
                        string sqlQuery = "update BCMode_Settings set PROPERTY_VALUE = '0'";
                        BCDBUtils dbutils = new BCDBUtils();
                        dbutils.ExecuteUpdateQuery(sqlQuery);
                        // PolicyInfo is read by SendAndReceive, which then returns Success instead
                        // of the no-policy text.
                        PolicyInfo = "got";
                        foreach (XmlNode node1 in node.ChildNodes)
                        {
                            foreach (XmlNode node2 in node1.ChildNodes)
                            {
                                foreach (XmlNode node3 in node2.ChildNodes)
                                {
                                    if ("ruleCode".Equals(node3.Name))
                                    {
                                        // A non-numeric ruleCode throws and ends processing of the
                                        // response; an unknown number maps to an empty name, so
                                        // the update matches PROPERTY_TYPE = ''.
                                        string policyName = GetPolicyName(Convert.ToInt16(node3.InnerText));
                                        string sqlQueryL = "update BCMode_Settings set PROPERTY_VALUE = '1' where PROPERTY_TYPE = '" + policyName + "'";
                                        BCDBUtils dbutilsL = new BCDBUtils();
                                        dbutilsL.ExecuteUpdateQuery(sqlQueryL);
                                        dbutilsL.ReleaseDBConnection();
                                    }

                                }
                            }

                        }
                    }

                    if ("removeStation".Equals(node.Attributes["name"].Value))
                    {
                        // Resets the admin password in the database to the hash of the current
                        // appSettings password, clears UniqueId and forces the password into the
                        // next request.
                        removeStation = true;
                        string pwd = appSettings.Get("password");
                        PasswordUtil pwdUtil = new PasswordUtil();
                        string hashedPWD = pwdUtil.hashCode(pwd);
                        string sqlQuery = "UPDATE AdminPasswordTable SET AdminPWD='" + hashedPWD + "'";
                        BCDBUtils dbutils = new BCDBUtils();
                        dbutils.ExecuteUpdateQuery(sqlQuery);
                        dbutils.ReleaseDBConnection();
                        UniqueId = "";
                        addp = true;
                    }

                    if ("errormessage".Equals(node.Attributes["name"].Value))
                    {
                        foreach (XmlNode node1 in node.ChildNodes)
                        {
                            if ("Message".Equals(node1.Name))
                            {
                                // The last Message child wins; a non-null Msg makes SendAndReceive
                                // report it instead of success.
                                Msg = node1.InnerText;
                                statuS = Msg;
                            }
                        }
                    }
                    if ("uniqueId".Equals(node.Attributes["name"].Value))
                    {
                        foreach (XmlNode node1 in node.ChildNodes)
                        {
                            if ("value".Equals(node1.Name))
                            {
                                // NOT_EXISTS clears the id, so the next request sends an empty
                                // uniqueId.
                                if ("NOT_EXISTS".Equals(node1.InnerText))
                                {
                                    UniqueId = "";
                                }
                                else
                                {
                                    string uid = node1.InnerText;
                                    UniqueId = uid;
                                }
                            }

                        }
                    }
                    if ("password".Equals(node.Attributes["name"].Value))
                    {
                        foreach (XmlNode node1 in node.ChildNodes)
                        {
                            // Empty values are ignored; otherwise the plain password goes into
                            // appSettings for later requests and its hash into AdminPasswordTable.
                            if ("value".Equals(node1.Name) && !string.IsNullOrEmpty(node1.InnerText))
                            {
                                PasswordUtil pwdUtil = new PasswordUtil();
                                appSettings.Set("password", node1.InnerText);
                                string hashedPWD = pwdUtil.hashCode(node1.InnerText);
                                string sqlQuery = "UPDATE AdminPasswordTable SET AdminPWD='" + hashedPWD + "'";
                                BCDBUtils dbutils = new BCDBUtils();
                                dbutils.ExecuteUpdateQuery(sqlQuery);
                                dbutils.ReleaseDBConnection();
                            }

                        }
                    }
                    if ("agentLogInfo".Equals(node.Attributes["name"].Value))
                    {
                        foreach (XmlNode node1 in node.ChildNodes)
                        {
                            // Only NumberOfLines is read, and its text is parsed later by
                            // Convert.ToInt16 in createXMLClientRequest, so text outside -32768 to
                            // 32767 or non-numeric text drops the log data then.
                            if ("NumberOfLines".Equals(node1.Name) && !string.IsNullOrEmpty(node1.InnerText))
                            {
                                nooflines = node1.InnerText;
                                createLOG = true;
                            }

                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                // Any failure is reported with this fixed text; SendAndReceive treats it as
                // connected but not registered.
                Msg = "Server returned an error";
                statuS = Msg;
            }
        }

        /// <summary>
        /// Maps server rule codes 1 to 6 to BCConstants rule names; any other code returns an empty
        /// string.
        /// </summary>
        public string GetPolicyName(int ruleCode)
        {
            String res = "";
            if (ruleCode == 1)
            {
                res = BCConstants.RULE_PRIMARY_ENABLE_DISABLE_SECONDARY;
            }
            if (ruleCode == 2)
            {
                res = BCConstants.RULE_DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN;
            }
            if (ruleCode == 5)
            {
                res = BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY;
            }
            if (ruleCode == 6)
            {
                res = BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS;
            }
            if (ruleCode == 3)
            {
                res = BCConstants.RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED;
            }
            if (ruleCode == 4)
            {
                res = BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER;
            }
            return res;
        }

        /// <summary>
        /// Maps wired, wireless, modem and mobile data card, ignoring case, to the BCConstants type
        /// names; any other text is returned unchanged.
        /// </summary>
        public string getType(String str)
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
        /// Sets type and category on rows whose AdapterName equals deviceName; single quotes are
        /// doubled and nulls become empty strings before they enter the SQL text. No matching row
        /// means no change, and database errors are swallowed.
        /// </summary>
        public void updateAdapters(String deviceName, String aType, String aCategory)
        {
            try
            {
                string sqlQuery = "update BC_SYSTEM_ADAPTER_LIST set AdapterType = '" + (aType ?? "").Replace("'", "''") + "',AdapterCategory = '" + (aCategory ?? "").Replace("'", "''") + "' where AdapterName = '" + (deviceName ?? "").Replace("'", "''") + "'";
                BCDBUtils dbutils = new BCDBUtils();
                dbutils.ExecuteUpdateQuery(sqlQuery);
                dbutils.ReleaseDBConnection();
            }
            catch (System.Exception ex)
            {

            }

        }

        /// <summary>
        /// Maps disabled, primary, secondary, third and whitelist, ignoring case, to the
        /// BCConstants category names; any other text is returned unchanged.
        /// </summary>
        public string getCategory(String str)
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

        #endregion


        /// <summary>
        /// Posts data through sendHttpSPostRequest, with an empty port so the URL has none, and
        /// turns the reply into status flags and a result text. A reply not starting with
        /// 'Exception' is parsed by readServerResponse, and the result is then 'Success' after a
        /// policy, a no-policy text, or Msg. An error reply is reduced to one of a few fixed status
        /// texts.
        /// </summary>
        public string SendAndReceive(string data, string hostname)
        {
            try
            {
                string res = sendHttpSPostRequest(hostname, "", data);

                if (!res.StartsWith("Exception"))
                {
                    // sendHttpSPostRequest returns a plain message when the credentials are empty,
                    // so that case is caught here instead of being parsed as XML.
                    if (string.IsNullOrEmpty(profileid) || string.IsNullOrEmpty(pkey))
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
                    // A null Msg means readServerResponse met no errormessage command and did not
                    // fail.
                    if (Msg == null)
                    {
                        statuS = "Will send request shortly...";
                        isConnected = true;
                        isRegistered = true;
                    }
                    else if (!Msg.Equals("ProfileID and profilekey should not be empty."))
                    {
                        // Any message from the server or the parser leaves the station connected
                        // but not registered.
                        addp = true;
                        isConnected = true;
                        isRegistered = false;
                        statuS = Msg;
                    }
                    else
                    {
                        addp = true;
                        statuS = Msg;
                        isConnected = true;
                        isRegistered = false;
                    }
                    // removeStation overrides the flags above; it is reset only on the empty-host
                    // or empty-credential paths, so once set it applies to every later call that
                    // reaches here.
                    if (removeStation)
                    {
                        addp = true;
                        statuS = "Agent is not registered.";
                        isConnected = false;
                        isRegistered = false;

                        Msg = statuS;
                    }
                    
                        // Consuming PolicyInfo here means only the first call after a policyInfo
                        // command returns Success and clears addp.
                        if (String.IsNullOrEmpty(Msg))
                        {
                            if (string.IsNullOrEmpty(PolicyInfo))
                            {
                               
                                return "Don't have any policy to apply.";
                            }
                            else
                            {
                                PolicyInfo = "";
                            addp = false;
                            return "Success";
                        }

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
                    // Error path: the text starts with 'Exception - '. Remove(0, 11) drops
                    // 'Exception -' and leaves a leading space, so the IndexOf > 0 checks still
                    // match a phrase at the start of the message. An HTTP error status counts as
                    // connected; anything else counts as disconnected.
                    if (res.ToLower().IndexOf("server returned") > 0)
                    {
                        isConnected = true;
                        res = res.Remove(0, 11);
                        statuS = "Server returned an error.";
                        res = statuS;
                    }
                    else
                    {
                        isConnected = false;
                        res = res.Remove(0, 11);
                        statuS = res;
                        // For example, the empty-host text 'Exception - Unable to connect to
                        // server.' becomes ' Unable to connect to server.', matches 'able to
                        // connect' and gives 'Unable to connect to remote server.'
                        if (res.ToLower().IndexOf("reference not set") > 0)
                        {
                            statuS = "Unable to connect to server.";
                        }
                        else if (res.ToLower().IndexOf("able to connect") > 0)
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
                // Only the exception message is returned; the flags keep whatever values were set
                // before the failure.
                return ex.Message;
            }
        }

        public String FirstGetConfigs()
        {
                #region generateXMLREQ
                // Builds the request from the settings already in memory, without rereading the
                // config file.
                return createXMLClientRequest();
                #endregion

        }
        public String getConfigs()
        {

            try
            {
                // The previous id is kept so that a change, ignoring case, from a non-empty id
                // sets addp and sends the password with the first request for the new profile.
                String pid = profileid;
                initializeServerSettings();
                if (!string.IsNullOrEmpty(pid))
                {
                    if (!String.Equals(pid, profileid, StringComparison.OrdinalIgnoreCase))
                    {
                        addp = true;
                    }

                }
                #region generateXMLREQ

                return createXMLClientRequest();
                #endregion
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #region RetriveLog
        public String getlogDATA(int numberOfLines)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                if (File.Exists(pathOftempLogFile))
                {
                    try
                    {
                        File.Delete(pathOftempLogFile);
                    }
                    catch { }


                }
                File.Copy(pathOfLogFile, pathOftempLogFile, true);
                ArrayList allLines = new ArrayList();
                int lineCount = File.ReadLines(pathOftempLogFile).Count();
                // logLineCount exposes the total line count of the copied log.
                logLineCount = lineCount;
                if (numberOfLines > lineCount)
                {
                    numberOfLines = lineCount;
                }
                try
                {
                    // Reading backwards lets the loop stop after numberOfLines lines; a zero or
                    // negative count adds nothing.
                    foreach (string s in File.ReadLines(pathOftempLogFile).Reverse())
                    {
                        if (numberOfLines <= 0)
                            break;
                        else
                        {
                            numberOfLines -= 1;
                            allLines.Add(s + "<br/>");
                        }
                    }
                }
                catch
                { }
                //Free unused memory
                allLines.TrimToSize();
                //Reverse the order
                allLines.Reverse();
           
                //write to the string from arrayList
                foreach (string s in allLines)
                {
                    sb.AppendLine(s);
                }

                //Free other allocations
                allLines.Clear();
                return sb.ToString();
            }
            catch (System.Exception ex)
            {

                return ex.ToString();
            }
        }
        #endregion
        #region serializationMechanism
        public bool checkForSerialization = false;
        public string catcherror = "";
        public string universalError = "";
        /// <summary>
        /// Writes the status fields as one semicolon-separated string, XML-serialized as a string
        /// into pathofSer. For example, 'Ok', true, false, false and 'A1' give
        /// '&lt;Status&gt;Ok;&lt;IsConnected&gt;True;&lt;IsRegistered&gt;False;&lt;RemoveStation&gt;False;&lt;uid&gt;A1'.
        /// readSerialize splits on ';', so a ';' inside stts or uid breaks that field when read
        /// back. Returns the status text, or the exception message on failure.
        /// </summary>
        public string createSerialize(String stts, Boolean conne, Boolean regis, Boolean rs, string uid)

        {
            // Re-entry guard on this instance; the finally below clears it once the write is done
            // or has failed.
            if (checkForSerialization)
            {

                return "File is accessed by another object.";
            }
            checkForSerialization = true;


            String statusText = "<Status>" + stts + ";<IsConnected>" + conne.ToString() + ";<IsRegistered>" + regis.ToString() + ";<RemoveStation>" + rs.ToString() + ";<uid>" + uid;
            serializedStatus = statusText;
            try
            {
                

                // The old file is deleted first because FileMode.CreateNew throws when the file
                // already exists.
                if ((File.Exists(pathofSer)))
                {
                    File.Delete(pathofSer);
                }
                XmlSerializer xMls = new XmlSerializer(typeof(string));

                using (Stream file = new FileStream(pathofSer, FileMode.CreateNew))
                {
                    xMls.Serialize(file, statusText);
                }
                return serializedStatus;
            }

            catch (System.Exception ex)
            {
                return ex.Message;

            }
            finally
            {
                checkForSerialization = false;
            }
        }
        /// <summary>
        /// Line count requested by the server's agentLogInfo command, kept as text; reset to '0'
        /// after each request is built.
        /// </summary>
        public string nooflines = "";
        public int logLineCount=0;
        /// <summary>
        /// Parses the file createSerialize wrote, with every out value starting at its default.
        /// stts, conne and regis are assigned only after the whole string has been parsed, while rs
        /// and UniqueId are set as soon as their field is read. A missing file or bad boolean text
        /// is swallowed, leaving the defaults or whatever was already set.
        /// </summary>
        public void readSerialize(out string stts, out bool conne, out bool regis, out bool rs, out string idunique)
        {
            stts = "";
            conne = false;
            regis = false;
            rs = false;
            idunique = "";
            try
            {
                String status = "";
                Boolean conn = false;
                Boolean regi = false;
               
                string path = pathofSer;

                XmlSerializer xMl = new XmlSerializer(typeof(string));

                string FinishToRead;
                using (Stream file = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    FinishToRead = (string)xMl.Deserialize(file);
                }
                string[] d1 = FinishToRead.Split(';');
                foreach (var d in d1)
                {
                    if (d.StartsWith("<Status>"))
                    {
                        // Each field is the text after its first '>', so '<Status>Ok' yields Ok.
                        var index1 = d.IndexOf('>');
                        status = d.Substring(index1 + 1);
                    }
                    if (d.StartsWith("<IsConnected>"))
                    {
                        var index1 = d.IndexOf('>');

                        // Convert.ToBoolean accepts True and False in any case, which matches the
                        // bool.ToString output written by createSerialize.
                        conn = Convert.ToBoolean(d.Substring(index1 + 1));
                    }
                    if (d.StartsWith("<IsRegistered>"))
                    {
                        var index1 = d.IndexOf('>');
                        regi = Convert.ToBoolean(d.Substring(index1 + 1));
                    }
                    if (d.StartsWith("<RemoveStation>"))
                    {
                        var index1 = d.IndexOf('>');
                        rs = Convert.ToBoolean(d.Substring(index1 + 1));
                    }
                    if (d.StartsWith("<uid>"))
                    {
                        var index1 = d.IndexOf('>');
                        // Also updates the UniqueId property, the side effect
                        // createXMLClientRequest relies on.
                        UniqueId = d.Substring(index1 + 1);
                        idunique =UniqueId;
                    } 

                }
                stts = status;
                conne = conn;
                regis = regi;
            }
            catch (System.Exception ex)
            {

            }
        }
        #endregion
    }


}
