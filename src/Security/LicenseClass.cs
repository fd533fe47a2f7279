/*
 * Handles product licensing. It reads startup and license files that were encrypted with an RSA
 * private key and decrypts them with the embedded public key. It activates a serial number through
 * a SOAP license service and answers feature, type and version queries. SecurityManager is a
 * lazily created singleton. Its license queries go through loadLicenseConfig, which prefers
 * SDW.dll in the startup folder: it strips a DES layer keyed by a hash of the machine serial,
 * RSA-decrypts the rest and parses the XML into LicenseConfig and its nested flag set. The other
 * getters decrypt the file named config again on every call; nothing is cached.
 */
using DravaRio.Logging;
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Dravario.LicenseService;

namespace Dravario.Security
{
    public class SecurityManager
    {
        /// <summary>
        /// Shared by all instances; some methods log through the static Logger helpers instead.
        /// </summary>
        private static readonly Logger log = new Logger();

        /// <summary>
        /// Holds the most recent activation reply. Register fills it synchronously and
        /// ls_ActivateCompleted fills it from the async completion event, so the last writer wins.
        /// </summary>
        private ReturnInfomation _ReturnInfomation;

        /// <summary>
        /// Private so that callers go through UniqueInstance.
        /// </summary>
        private SecurityManager()
        {

        }

        private static SecurityManager _UniqueInstance = null;

        /// <summary>
        /// Creates the instance on first access. There is no lock, so two threads racing on the
        /// first access can each construct one; the class holds only the reply field, so either
        /// copy behaves the same.
        /// </summary>
        public static SecurityManager UniqueInstance
        {
            get
            {
                if (_UniqueInstance == null)
                {
                    _UniqueInstance = new SecurityManager();
                }

                return _UniqueInstance;
            }
        }

        /// <summary>
        /// 检查系列号是否存在SerialNumber
        /// </summary>
        /// <returns></returns>
        public static bool IsSNExist()
        {
            // Returns false only when the serial helper gives exactly the empty string; any other
            // value, whitespace included, counts as present.
            bool bTemp = true;
            if (Utility.GetSN_All() == "")
            {
                bTemp = false;
            }
            return bTemp;
        }

        public bool IsRegist()
        {
            // The default LicenseConfig sets Serial to String.Empty, not null. When no file could
            // be read, the result therefore comes from Regist, which defaults to false. Serial is
            // null only when the serial element's first child has no value, for example when it is
            // a nested element.
            LicenseConfig stConfig = loadLicenseConfig();
            if (stConfig.Serial == null)
            {
                return false;
            }
            return stConfig.Regist;

        }

        public int Register(string RegCode)
        {
			// An existing SDW.dll short-circuits activation: the stored license's state is
			// returned without contacting the service. checkLicense looks in the current
			// directory, while loadLicenseConfig reads from the startup path.
			if (checkLicense()) 
			{
                LicenseConfig stConfig = loadLicenseConfig();
				return stConfig.State;
			}

            string sn = Utility.GetSN_All();
            // Return code -1 means no machine serial is available, so no hardware IDs can be
            // derived.
            if (sn == "")
            {
                log.Error("sn == \"\" in Register, -1 will be returned");
                return -1;
            }
			// The hash string must be at least 24 characters, or Substring throws before the try
			// block. pid is characters 0 to 7 and vid is characters 16 to 23. pid later doubles as
			// the DES key for the returned license.
			string SHA1SN = MD5.ComputeHash(sn);
			string pid = SHA1SN.Substring(0, 8);
			string vid = SHA1SN.Substring(16, 8);

            string str1 = "";
            // A missing config leaves str1 empty, and that empty string is still passed to
            // RSA.Decrypt and LoadConfig. Errors in this section occur outside the try block, so
            // they reach the caller instead of becoming -2.
            if (File.Exists("config"))
            {
                StreamReader sr = File.OpenText("config");
                str1 = sr.ReadToEnd();
                sr.Close();
            }

            // The same modulus and public exponent 65537 are rebuilt in every method that reads
            // config, SDW.dll or a template. All of them must match the private key used by
            // EncryptTemplate and ResetVersionNumber.
            BigInteger module = new BigInteger("128463516502120742073491611151586955140034099102773553284548256947910709586367239826630762979961408895469104774498413529089968892796737823386877175286343256321306880861931691755864420237424386831534501803478894423579578268112674434668402166429969219986111602595387204630478508452698172936912654376616701897427", 10);
            BigInteger key = new BigInteger("65537", 10);
            RSAPublicKEY RSA_Pub_Key = new RSAPublicKEY(module, key);

            string str2 = RSA.Decrypt(str1, RSA_Pub_Key);

		    StartUpConfig config = new StartUpConfig();
            config.LoadConfig(str2);


            try
            {
                LicenseServiceSoapClient ls = new LicenseServiceSoapClient();

                    // The activation request carries both hardware ID halves, the product version,
                    // type and description from config, and the registration code the user
                    // entered.
                    ActivationInfo ai = new ActivationInfo();
                    ai.HardWareID = new ArrayOfString();
                    ai.HardWareID.Add(pid);
                    ai.HardWareID.Add(vid);
                    ai.Version = config.Version;
                    ai.Type = config.Type;
                    ai.SerialNum = RegCode;
                    ai.Description = config.Desc;
                    IPAddress[] addressList = Dns.GetHostAddresses(System.Environment.UserDomainName);
                    // If the host resolves to several IPv4 addresses, the loop keeps the last one.
                    // If there are none, ActivateIP stays unset. IPv6 entries are skipped.
                    foreach (IPAddress ip in addressList)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ai.ActivateIP = ip.ToString();
                        }
                    }
                    ai.ActivateOS = System.Environment.OSVersion.VersionString;
                    // This is a blocking call; any network or service fault goes to the catch
                    // block and returns -2.
                    _ReturnInfomation = ls.Activate(ai);

                //激活后传回来的license，需要解密，验证，存入到sdw中。
                string returnLicense = _ReturnInfomation.License;
                DravaRio.Logging.Logger.S_DebugFormat("返回的License为：{0}", returnLicense);
                // An empty license string means nothing is stored, but the server's Result code is
                // still returned below.
                if (returnLicense != "")
                {
                    /* 激活服务器返回的license验证算法
					*	1.对sn使用md5进行散列，然后截取其中的pid和vid
					*	2.使用des算法对返回内容进行解密
					*	3.使用rsa算法验证
					*	4.保存到sdw中
					*/
					string returnLicense_Des64 = MyDES64.Decrypt(returnLicense, pid);
					// The decrypted value is not kept. The call matters only in that an exception
					// from it, or from the DES step, reaches the catch block, returns -2 and skips
					// the write below.
					RSA.Decrypt(returnLicense_Des64, key, module);
					// The reply is written exactly as received, still DES-encrypted, to SDW.dll in
					// the current directory. loadLicenseConfig undoes both layers on each read:
					// DES with pid, then RSA with the public key.
					File.WriteAllText("SDW.dll", returnLicense);
                }

                // The service's Result enum is passed through as an int. Callers must tell these
                // values apart from the local codes -1 and -2.
                return (int)_ReturnInfomation.Result;
            }
            catch (Exception ex)
            {
                Logger.S_Error(ex);
                Console.WriteLine(ex);
                return -2;
            }
        }

        /// <summary>
        /// Handles completion of an asynchronous Activate call. It stores the reply in the same
        /// field Register uses and logs the error, if any.
        /// </summary>
        private void ls_ActivateCompleted(object sender, ActivateCompletedEventArgs e)
        {
            _ReturnInfomation = new ReturnInfomation();

            _ReturnInfomation = e.Result;
            if (e.Error != null)
            {
                log.Error(e.Error);
            }
        }

        /// <summary>
        /// Always returns a LicenseConfig object. Missing files, a missing serial and parse
        /// failures all yield the constructor defaults. Type is then Free, Desc is Standard and
        /// every flag keeps its initial value.
        /// </summary>
        private LicenseConfig loadLicenseConfig()
        {
            LicenseConfig stConfig = new LicenseConfig();

            BigInteger module = new BigInteger("128463516502120742073491611151586955140034099102773553284548256947910709586367239826630762979961408895469104774498413529089968892796737823386877175286343256321306880861931691755864420237424386831534501803478894423579578268112674434668402166429969219986111602595387204630478508452698172936912654376616701897427", 10);
            BigInteger key = new BigInteger("65537", 10);

            RSAPublicKEY RSA_Pub_Key = new RSAPublicKEY(module, key);

            // SDW.dll takes priority. The config file is read only when no license file exists, so
            // an activated install never sees license fields from config.
            if (File.Exists(Application.StartupPath + "\\SDW.dll"))
            {
                StreamReader sr = File.OpenText(Application.StartupPath + "\\SDW.dll");
                string str = sr.ReadToEnd();
                sr.Close();
                //以上实现读取sdw文件然后给str变量赋值

                //以下实现解密sdw文件，在内存中
				string sn = Utility.GetSN_All();
				// Without a serial there is no DES key, so the encrypted license cannot be read
				// and defaults are returned.
				if (sn == "")
				{
					log.Error("sn == \"\" in loadLicenseConfig");
					return stConfig;
				}
				string SHA1SN = MD5.ComputeHash(sn);
				string pid = SHA1SN.Substring(0, 8);
				string vid = SHA1SN.Substring(16, 8);

				string str_de_des64 = MyDES64.Decrypt(str, pid);
                log.Debug("-------str_de_des64-------   " + str_de_des64);

				string msg = RSA.Decrypt(str_de_des64, RSA_Pub_Key);
                log.Debug("msg       " + msg);

				// The parse result is ignored. A malformed license leaves the fields parsed before
				// the failure, with a fresh default flag set.
				stConfig.loadLicenseConfig(msg);

				return stConfig;

            }

            else if (File.Exists(Application.StartupPath + "\\config"))
            {
                //读取config文件并解密
				string str1 = File.ReadAllText(Application.StartupPath + "\\config");

				string str2 = RSA.Decrypt(str1, RSA_Pub_Key);

				stConfig.loadLicenseConfig(str2);
                return stConfig;
            }

            else
            {
				log.Error("没有license和config");
                return stConfig;
            }


        }
        /// <summary>
        /// 检查配置文件内条目是否有效
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Check(string name)
        {
			log.Debug("Path : " + System.Environment.CurrentDirectory);

			bool brtnval = false;
            // Lower-casing makes the lookup case-insensitive. For example, "CreateVE" becomes
            // "createve" and maps to CreateVE. Any name not listed falls to default and returns
            // false.
            name = name.ToLower();
            // The license file is decrypted and parsed again on every call. Config is never null
            // here, because both the constructor and the parse-failure path assign a fresh flag
            // set.
            LicenseConfig config = loadLicenseConfig();

            log.Debug("check name :" + name);
            log.Debug("create: " + config.Config.Create);

            switch (name)
            {
                case "create":
                    brtnval = config.Config.Create;
                    break;
                case "createve":
                    brtnval = config.Config.CreateVE;
                    break;
                case "update":
                    brtnval = config.Config.Update;
                    break;
                case "ad":
                    brtnval = config.Config.Ad;
                    break;
                case "backupandrestore":
                    brtnval = config.Config.BackupAndRestore;
                    break;
                case "loadve":
                    brtnval = config.Config.LoadVE;
                    break;
                case "deleteve":
                    brtnval = config.Config.Deleteve;
                    break;
                case "setvepassword":
                    brtnval = config.Config.Setvepassword;
                    break;
                case "initialve":
                    brtnval = config.Config.Initialve;
                    break;
                case "supportos":
                    {
                        // Codes 0 and 1 restrict the OS major version: 0 requires 6 and 1 requires
                        // 5. Any other code allows everything. For example, code 0 on major 10
                        // gives false, code 0 on major 6 falls through to the final else and gives
                        // true, and code 3 gives true.
                        int typeis = Convert.ToInt32(config.Config.Supportos);
                        if (typeis == 0 && System.Environment.OSVersion.Version.Major != 6)
                        {
                            brtnval = false;
                        }
                        else if (typeis == 1 && System.Environment.OSVersion.Version.Major != 5)
                        {
                            brtnval = false;
                        }
                        else if (typeis == 2)
                        {
                            brtnval = true;
                        }
                        else
                        {
                            brtnval = true;
                        }
                        break;
                    }
                case "createdisk":
                    brtnval = config.Config.Createdisk;
                    break;
                case "createencryptdisk":
                    brtnval = config.Config.Createencryptdisk;
                    break;
                case "loadiso":
                    brtnval = config.Config.Loadiso;
                    break;
                case "restartve":
                    brtnval = config.Config.Restartve;
                    break;
                case "loadfolder":
                    brtnval = config.Config.Loadfolder;
                    break;
                default:
                    break;
            }
            log.Debug("check " + name + " result" + brtnval);
            return brtnval;
        }

        /// <summary>
        /// 检查license是否有效
        /// </summary>
        /// <returns></returns>
        private bool checkLicense()
        {
            // Checks only that the file exists in the current working directory; its contents are
            // not decrypted or validated here.
            FileInfo fi = new FileInfo(@"SDW.dll");
            if (fi.Exists==true)
                return true;
            return false;
        }

        public VersionType GetVersionType()
        {
            VersionType type = VersionType.Free;
            LicenseConfig stConfig = loadLicenseConfig();
            // Matching ignores case: "OEM" becomes "oem" and maps to OEM. An unrecognised type
            // keeps the Free default.
            switch (stConfig.Type.ToLower())
            {
                case "free":
                    type = VersionType.Free;
                    break;
                case "oem":
                    type = VersionType.OEM;
                    break;
                case "personal":
                    type = VersionType.Personal;
                    break;
                case "enterprise":
                    type = VersionType.Enterprise;
                    break;
                case "dravariohome":
                    type = VersionType.DravaRioHome;
                    break;
            }
            return type;
        }

        public Stream DecryptTemplate(string inPath)
        {
            // Falls back to a TEMP folder beside the system directory when the variable is unset.
            // For example, a system directory of C:\Windows\System32 gives C:\Windows\TEMP. The
            // folder is created if it is missing.
            string mTemp = System.Environment.GetEnvironmentVariable("TEMP");
            if (mTemp == null)
            {
                mTemp = Path.Combine(Path.GetDirectoryName(System.Environment.SystemDirectory), "TEMP");
            }

            if (!Directory.Exists(mTemp))
            {
                Directory.CreateDirectory(mTemp);
            }

            string tplfile = Path.Combine(mTemp, "Template");

            // Any existing Template file in that folder is removed. If the delete fails, the error
            // is logged and decryption continues.
            if (File.Exists(tplfile))
            {
                try
                {
                    File.Delete(tplfile);
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
            }
                        
            string str = File.ReadAllText(inPath);
            //以下是RSA的解密参数，公钥
            BigInteger module = new BigInteger("128463516502120742073491611151586955140034099102773553284548256947910709586367239826630762979961408895469104774498413529089968892796737823386877175286343256321306880861931691755864420237424386831534501803478894423579578268112674434668402166429969219986111602595387204630478508452698172936912654376616701897427", 10);
            BigInteger key = new BigInteger("65537", 10);
            RSAPublicKEY pubKey = new RSAPublicKEY(module, key);
            string msgStr;

            // This reverses EncryptTemplate: RSA-decrypt to Base64 text, decode it to bytes, then
            // interpret them as UTF-8. The round trip through a string and back to UTF-8 bytes
            // gives the stream its contents.
            msgStr = RSA.Decrypt(str, pubKey, "UTF8");
            byte[] _str2 = Convert.FromBase64String(msgStr);
           string str2 = System.Text.Encoding.UTF8.GetString(_str2);
            MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(str2));
            // The stream starts at position 0 and the caller owns it. Nothing is written to disk
            // by this overload.
            return ms;

        }
        /// <summary>
        /// Builds a template file that both DecryptTemplate overloads can read. The input text is
        /// UTF-8 encoded, Base64 encoded and then encrypted with the private key, so only holders
        /// of that key can produce readable templates.
        /// </summary>
        public void EncryptTemplate(string inPath, string outPath)
        {
            //以下是RSA的密钥参数，私钥
            BigInteger module = new BigInteger("128463516502120742073491611151586955140034099102773553284548256947910709586367239826630762979961408895469104774498413529089968892796737823386877175286343256321306880861931691755864420237424386831534501803478894423579578268112674434668402166429969219986111602595387204630478508452698172936912654376616701897427", 10);
            BigInteger priKey = new BigInteger("RSA_PRIVATE_EXPONENT_PLACEHOLDER", 10);
            RSAPrivateKEY priKey1 = new RSAPrivateKEY(priKey, module);
            StreamReader reader = File.OpenText(inPath);
            string str = reader.ReadToEnd().ToString();

            byte[] _str = System.Text.Encoding.UTF8.GetBytes(str);
            string str2 = Convert.ToBase64String(_str);
            string msgStr;

            msgStr = RSA.Encrypt(str2, priKey1, "UTF8");

            File.WriteAllText(outPath, msgStr);
        }

        /// <summary>
        /// Same decoding as the stream overload, but the plain text is written to outPath. An
        /// existing output file is deleted first, and a failed delete is only logged. WriteAllText
        /// overwrites the file anyway.
        /// </summary>
        public void DecryptTemplate(string inPath, string outPath)
        {
            if (File.Exists(outPath))
            {
                try
                {
                    File.Delete(outPath);
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
            }
            string str = File.ReadAllText(inPath);
            //以下是RSA的解密参数，公钥
            BigInteger module = new BigInteger("128463516502120742073491611151586955140034099102773553284548256947910709586367239826630762979961408895469104774498413529089968892796737823386877175286343256321306880861931691755864420237424386831534501803478894423579578268112674434668402166429969219986111602595387204630478508452698172936912654376616701897427", 10);
            BigInteger key = new BigInteger("65537", 10);
            RSAPublicKEY pubKey = new RSAPublicKEY(module, key);
            string msgStr;

            msgStr = RSA.Decrypt(str, pubKey, "UTF8");
            byte[] _str2 = Convert.FromBase64String(msgStr);
            File.WriteAllText(outPath, System.Text.Encoding.UTF8.GetString(_str2));


        }

        /// <summary>
        /// 获取config文件的版本号
        /// </summary>
        /// <returns>版本号</returns>
        public string GetVersionNumber()
        {
            // This reader and the getters after it expect config in the current directory and
            // throw if it is missing. Each call decrypts the whole file again.
            StreamReader sr = File.OpenText("config");
            string str1 = sr.ReadToEnd();
            sr.Close();

            BigInteger module = new BigInteger("128463516502120742073491611151586955140034099102773553284548256947910709586367239826630762979961408895469104774498413529089968892796737823386877175286343256321306880861931691755864420237424386831534501803478894423579578268112674434668402166429969219986111602595387204630478508452698172936912654376616701897427", 10);
            BigInteger key = new BigInteger("65537", 10);
            RSAPublicKEY RSA_Pub_Key = new RSAPublicKEY(module, key);
            string str2 = RSA.Decrypt(str1, RSA_Pub_Key);
            // The full decrypted configuration is echoed to the console on each call.
            Console.WriteLine("MSG : :" + str2);
            StartUpConfig config = new StartUpConfig();
            config.LoadConfig(str2);

            return config.Version;
        }
        public string GetConfigType()
        {
            string str1 = File.ReadAllText("config");

            BigInteger module = new BigInteger("128463516502120742073491611151586955140034099102773553284548256947910709586367239826630762979961408895469104774498413529089968892796737823386877175286343256321306880861931691755864420237424386831534501803478894423579578268112674434668402166429969219986111602595387204630478508452698172936912654376616701897427", 10);
            BigInteger key = new BigInteger("65537", 10);
            RSAPublicKEY RSA_Pub_Key = new RSAPublicKEY(module, key);
            string str2 = RSA.Decrypt(str1, RSA_Pub_Key);
            Console.WriteLine("MSG : :" + str2);
            StartUpConfig config = new StartUpConfig();
            config.LoadConfig(str2);

            // Upper-cased for callers, so "Personal" comes back as "PERSONAL". A config without a
            // type element returns the default "FREE".
            return config.Type.ToUpper();
        }

        /// <summary>
        /// Returns a fresh, fully parsed StartUpConfig object. Changing it does not touch the file;
        /// ResetVersionNumber is the only method here that writes config back.
        /// </summary>
        public StartUpConfig GetConfig()
        {
            string str1 = File.ReadAllText("config");

            BigInteger module = new BigInteger("128463516502120742073491611151586955140034099102773553284548256947910709586367239826630762979961408895469104774498413529089968892796737823386877175286343256321306880861931691755864420237424386831534501803478894423579578268112674434668402166429969219986111602595387204630478508452698172936912654376616701897427", 10);
            BigInteger key = new BigInteger("65537", 10);
            RSAPublicKEY RSA_Pub_Key = new RSAPublicKEY(module, key);
            string str2 = RSA.Decrypt(str1, RSA_Pub_Key);
            Console.WriteLine("MSG : :" + str2);
            StartUpConfig config = new StartUpConfig();
            config.LoadConfig(str2);
            return config;
        }

        public string GetBuildTime()
        {
            StreamReader sr = File.OpenText("config");

            string str1 = sr.ReadToEnd();
            sr.Close();

            BigInteger module = new BigInteger("128463516502120742073491611151586955140034099102773553284548256947910709586367239826630762979961408895469104774498413529089968892796737823386877175286343256321306880861931691755864420237424386831534501803478894423579578268112674434668402166429969219986111602595387204630478508452698172936912654376616701897427", 10);
            BigInteger key = new BigInteger("65537", 10);
            RSAPublicKEY RSA_Pub_Key = new RSAPublicKEY(module, key);
            string str2 = RSA.Decrypt(str1, RSA_Pub_Key);


            Console.WriteLine("MSG : :" + str2);
            StartUpConfig config = new StartUpConfig();
            config.LoadConfig(str2);

            // Returns null when the file has no buildtime element, because the constructor does
            // not initialise that field.
            return config.Build;
        }

        public bool IsNeedRegist()
        {
            StreamReader sr = File.OpenText("config");

            string str1 = sr.ReadToEnd();
            sr.Close();

            BigInteger module = new BigInteger("128463516502120742073491611151586955140034099102773553284548256947910709586367239826630762979961408895469104774498413529089968892796737823386877175286343256321306880861931691755864420237424386831534501803478894423579578268112674434668402166429969219986111602595387204630478508452698172936912654376616701897427", 10);
            BigInteger key = new BigInteger("65537", 10);
            RSAPublicKEY RSA_Pub_Key = new RSAPublicKEY(module, key);
            string str2 = RSA.Decrypt(str1, RSA_Pub_Key);

            Console.WriteLine("MSG : :" + str2);
            StartUpConfig config = new StartUpConfig();
            config.LoadConfig(str2);
            // Defaults to false when the element is absent or holds a value other than the four
            // accepted spellings.
            return config.Isneedactivate;
        }

        public bool ResetVersionNumber(string newversion)
        {
            StreamReader sr = File.OpenText("config");


            /*读取文件并关闭文件，将内容放入strTemp中*/
            string strTemp = sr.ReadToEnd();
            sr.Close();

            /*加密解密参数，公钥*/
            BigInteger module = new BigInteger("128463516502120742073491611151586955140034099102773553284548256947910709586367239826630762979961408895469104774498413529089968892796737823386877175286343256321306880861931691755864420237424386831534501803478894423579578268112674434668402166429969219986111602595387204630478508452698172936912654376616701897427", 10);
            BigInteger key = new BigInteger("65537", 10);
            RSAPublicKEY RSA_Pub_Key = new RSAPublicKEY(module, key);


            string msgStr1;

            msgStr1 = RSA.Decrypt(strTemp, RSA_Pub_Key);


            //以下实现解密过程
            StartUpConfig config = new StartUpConfig();
            config.LoadConfig(msgStr1);

            // Only the version changes. The other values are copied from the decrypted file as
            // they were parsed.
            config.Version = newversion;


            // The new file holds only type, desc, version, regist, state and cyph. Any other
            // element in the old file, such as site, buildtime or isneedactivate, is not part of
            // the rewritten content. Values are concatenated without XML escaping.
            string str2 = "<root><type>" + config.Type
                + "</type><desc>" + config.Desc
                + "</desc><version>" + config.Version
                + "</version><regist>" + config.Regist.ToString()
                + "</regist><state>" + config.State
                + "</state><cyph>" + config.Cyph
                + "</cyph></root>";

            //以下实现加密过程
            BigInteger priKey1 = new BigInteger("RSA_PRIVATE_EXPONENT_PLACEHOLDER", 10);
            RSAPrivateKEY priKey2 = new RSAPrivateKEY(priKey1, module);


            // Encrypting with the private key keeps the file readable by the public-key Decrypt
            // used by every reader in this class.
            msgStr1 = RSA.Encrypt(str2, priKey2);
            if (File.Exists("config"))
            {
                try
                {
                    // A failed delete is ignored silently. WriteAllText then overwrites the file
                    // anyway, and any failure there propagates to the caller. The method otherwise
                    // always returns true.
                    File.Delete("config");
                }
                catch
                {
                }

            }

            File.WriteAllText("config", msgStr1);
            return true;
        }

        public string GetRegCode()
        {
            LicenseConfig stConfig = loadLicenseConfig();
            // Returns String.Empty when no license or config could be read.
            return stConfig.Serial;
        }

        public string GetDesc()
        {
            LicenseConfig stConfig;
			
            // Without SDW.dll in the current directory, this returns the default "Standard" even
            // when config holds a different description.
            if (checkLicense()) {
                 stConfig = loadLicenseConfig();
			}
		    else 
		    {
                 stConfig = new LicenseConfig();
			}

            return stConfig.Desc;
        }
    }


    /// <summary>
    /// Holds the feature flags parsed from the license's product element. Ad, update,
    /// setvepassword, initialve and restartve default to true and supportos defaults to 1. Every
    /// other flag defaults to false until the XML sets it.
    /// </summary>
    public class Dravarioconfig
    {
        private bool create;
        //是否可创建ve
        bool ad = true;
        //是否可使用广告功能
        bool update = true;
        //更新
        private bool loadVE;
        //是否可以载入虚拟机
        private bool backupAndRestore;
        //镜像迁移
        private bool deleteve;
        //删除虚拟环境
        bool setvepassword = true;
        //设置虚拟环境密码
        int supportos = 1;
        //支持的os类型
        private bool loadfolder;
        //载入目录模式物理PC的体验方式
        private bool createdisk;
        //建立RAW类型的磁盘
        private bool createencryptdisk;
        //建立加密磁盘
        private bool loadiso;
        //是否可以载入ISO虚拟机
        private bool createve;
        //创建Ve
        bool initialve = true;
        bool restartve = true;

        public bool Loadfolder
        {
            get { return loadfolder; }
        }

        /// <summary>
        /// Reads each child element by lower-cased name. Elements without children are skipped, and
        /// unknown names are ignored. Boolean.Parse accepts True and true and throws on anything
        /// else. The first exception stops the loop and returns false, but flags set before it are
        /// kept.
        /// </summary>
        public bool loadConfig(XmlNode noderoot)
        {
            try
            {
                XmlNodeList nl = noderoot.ChildNodes;

                foreach (XmlNode nd in nl)
                {
                    if (nd.HasChildNodes)
                    {
                        switch (nd.Name.ToLower())
                        {
                            case "create":
                                create = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "loadve":
                                loadVE = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "ad":
                                ad = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "update":
                                update = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "backupandrestore":
                                backupAndRestore = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "deleteve":
                                deleteve = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "setvepassword":
                                setvepassword = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "supportos":
                                // Any integer is stored, but Check gives meaning only to 0 and 1.
                                // Every other value permits all OS versions.
                                supportos = Int32.Parse(nd.FirstChild.Value);
                                break;
                            case "createdisk":
                                createdisk = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "createencryptdisk":
                                createencryptdisk = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "loadiso":
                                loadiso = Boolean.Parse(nd.FirstChild.Value);
                                break;

                            case "createve":
                                createve = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "initialve":
                                initialve = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "restartve":
                                restartve = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            case "loadfolder":
                                loadfolder = Boolean.Parse(nd.FirstChild.Value);
                                break;
                            default:
                                break;

                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool Restartve
        {
            get { return restartve; }
        }

        public bool Initialve
        {
            get { return initialve; }
        }

        public bool Createdisk
        {
            get { return createdisk; }
        }

        public bool Createencryptdisk
        {
            get { return createencryptdisk; }
        }

        public bool Loadiso
        {
            get { return loadiso; }
        }

        public bool Create
        {

            get { return create; }
        }

        public bool LoadVE
        {

            get { return loadVE; }
        }

        public bool Ad
        {
            get { return ad; }
        }

        public bool Update
        {
            get { return update; }
        }

        public bool BackupAndRestore
        {
            get { return backupAndRestore; }
        }

        public bool Deleteve
        {
            get { return deleteve; }
        }

        public bool Setvepassword
        {
            get { return setvepassword; }
        }

        public int Supportos
        {
            get { return supportos; }
        }

        public bool CreateVE
        {
            get { return createve; }
        }
    }

    /// <summary>
    /// Holds the license fields read from decrypted license or config XML. Until a parse sets them,
    /// fields keep the constructor defaults.
    /// </summary>
    public class LicenseConfig
    {
        private string type;
        private string desc;
        private string version;
        private bool regist;
        private int state;
        private string checkNumber;
        private string license;
        private int expiration;
        private string updateSite;

        private string serial;
        //序列号

        Dravarioconfig config;

        public string Type
        {
            get { return type; }
        }

        public string Desc
        {
            get { return desc; }
        }

        public int State
        {
            get { return state; }
        }

        public string Version
        {
            get { return version; }
        }

        public bool Regist
        {
            get { return regist; }
        }

        public string CheckNumber
        {
            get { return checkNumber; }
        }

        public string License
        {
            get { return license; }
        }

        public int Expiration
        {
            get { return expiration; }
        }

        public string UpdateSite
        {
            get { return updateSite; }
        }

        public Dravarioconfig Config
        {
            get { return config; }
        }
        public string Serial
        {
            get { return serial;}
        }


        public LicenseConfig()
        {
            type = "Free";
            desc = "Standard";
            version = "000";
            regist = false;
            state = 0;
            updateSite = "127.0.0.1";
            checkNumber = "";
            license = "";
            serial = String.Empty;
            // The expiration default is 300 when the XML has no expiration element. No code in
            // this class reads this value.
            expiration = 300;
            config = new Dravarioconfig();

        }

        /// <summary>
        /// Element names are case-sensitive here, unlike in the flag parser. Only the regist
        /// spellings True, true, False and false change Regist, and only the strings "0" to "3"
        /// change State. Any other value leaves the previous one. Returns false if the XML is
        /// malformed or an int parse fails, keeping fields set before the failure.
        /// </summary>
        public bool loadLicenseConfig(string xml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the XML are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                XmlNodeList nl;
                nl = doc.DocumentElement.ChildNodes;
                foreach (XmlNode nd in nl)
                {
                    // Skips any node whose outer XML contains a comment opener. This covers
                    // comment nodes, and also an element that contains a comment anywhere inside
                    // it.
                    System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("<!--(.*?)");
                    if (!reg.IsMatch(nd.OuterXml) && nd.HasChildNodes)
                    {
                        switch (nd.Name)
                        {
                            case "type":
                                type = nd.FirstChild.Value;
                                break;
                            case "desc":
                                desc = nd.FirstChild.Value;
                                break;
                            case "version":
                                version = nd.FirstChild.Value;
                                break;
                            case "regist":
                                switch(nd.FirstChild.Value)
                                {
                                    case "True":
                                        regist = true;
                                        break;
					                case "true":
                                        regist = true;
                                        break;
                                    case "False":
                                        regist = false;
                                        break;
                                    case "false":
                                        regist = false;
                                        break;
                                    default:
                                        break;
                                }
								
                                
                                break;
                            case "state":
                                switch(nd.FirstChild.Value)
                                {
                                    case "0":
                                        state = 0;
                                        break;
                                    case "1":
                                        state = 1;
                                        break;
                                    case "2":
                                        state = 2;
                                        break;
                                    case "3":
                                        state = 3;
                                        break;
                                    default:
                                        break;
                                }  
                                break;
                            case "checkNumber":
                                checkNumber = nd.FirstChild.Value;
                                break;
                            case "license":
                                license = nd.FirstChild.Value;
                                break;
                            case "expiration":
                                // Int32.Parse throws on a non-numeric value. The catch block then
                                // resets the flag set and returns false.
                                expiration = Int32.Parse(nd.FirstChild.Value);
                                break;
                            case "site":
                                updateSite = nd.FirstChild.Value;
                                break;
                            case "serial":
                                serial = nd.FirstChild.Value;
                                break;
                            case "dravario":
                                // A fresh flag set replaces the previous one, so a repeated
                                // element does not mix values from two occurrences.
                                config = new Dravarioconfig();
                                config.loadConfig(nd);
                                
                                break;
							case "test":
                                break;                      
							
                        }
						
						
                    }
                }
            }
            catch
            {
                // Only the flag set is reset on failure; scalar fields parsed before the error
                // keep their new values.
                config = new Dravarioconfig();
                return false;
            }
            return true;

        }


    }

    /// <summary>
    /// Holds the fields of the decrypted config file. Unlike LicenseConfig, LoadConfig has no try
    /// block, so malformed XML throws to the caller.
    /// </summary>
    public class StartUpConfig
    {
        private string type;
        private string desc;
        private string version;
        private bool regist;
        private int state;
        private string cyph;
        private bool encrypt;
        private string site;
        private string build;


        private bool isneedactivate;
        //是否需要激活

        private string serialnum;
        //序列号

        public string Serialnum
        {
            get { return serialnum; }

        }

        public bool Isneedactivate
        {
            get { return isneedactivate; }
        }

        /// <summary>
        /// The serial number, build time and the need-activation flag are not set here, so they
        /// stay null, null and false unless the XML provides them.
        /// </summary>
        public StartUpConfig()
        {
            type = "Free";
            desc = "Standard";
            version = "0.0.0000";
            regist = false;
            state = 0;
            cyph = "";
            encrypt = false;
            site = "127.0.0.1";
        }

        /// <summary>
        /// Always returns true when it returns at all; parse failures surface as exceptions. Values
        /// outside the accepted spellings for isneedactivate and state leave the previous value.
        /// For example, "TRUE" leaves isneedactivate false.
        /// </summary>
        public bool LoadConfig(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XmlNodeList nl = doc.DocumentElement.ChildNodes;
            foreach (XmlNode nd in nl)
            {
                // Uses the same comment-skipping test as LicenseConfig, so an element that
                // contains a comment is ignored as a whole.
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("<!--(.*?)");
                if (!reg.IsMatch(nd.OuterXml) && nd.HasChildNodes)
                {
                    switch (nd.Name)
                    {
                        case "type": type = nd.FirstChild.Value; break;
                        case "desc": desc = nd.FirstChild.Value; break;
                        case "version": version = nd.FirstChild.Value; break;
                        case "isneedactivate":
                            switch (nd.FirstChild.Value)
                            {
                                case "True":
                                    isneedactivate = true;
                                    break;
                                case "true":
                                    isneedactivate = true;
                                    break;
                                case "False":
                                    isneedactivate = false;
                                    break;
                                case "false":
                                    isneedactivate = false;
                                    break;
                            }
                            break;
                        case "state":
                            switch (nd.FirstChild.Value)
                            {
                                case "0": state = 0;
                                    break;
                                case "1": state = 1;
                                    break;
                                case "2": state = 2;
                                    break;
                                case "3": state = 3;
                                    break;
                            }
                            break;
                        case "cyph": cyph = nd.FirstChild.Value; break;
                        case "site": site = nd.FirstChild.Value; break;
                        // The element is named buildtime, but its value is exposed through Build.
                        case "buildtime": build = nd.FirstChild.Value; break;
                    }
                }
            }
            return true;
        }


        public string Type { get { return type; } }

        public string Desc { get { return desc; } }

        public int State { get { return state; } }

        /// <summary>
        /// The setter exists so ResetVersionNumber can change the version before writing the file
        /// back.
        /// </summary>
        public string Version { get { return version; } set { version = value; } }

        public bool Regist { get { return regist; } }

        public string Cyph { get { return cyph; } }

        public bool Encrypt { get { return encrypt; } }

        public string Build { get { return build; } }
    }
}
