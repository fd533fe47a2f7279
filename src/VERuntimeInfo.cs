/*
 * Holds the runtime details of one VE and converts them to and from JSON with Newtonsoft.Json.
 * JsonSerialize and ToString write the public properties only. The job handle sits in a private
 * field reached through GetJob and SetJob, so it is never written, and JsonDeserialize leaves it
 * at IntPtr.Zero.
 */
using System;
using Newtonsoft.Json;
using Dravario.Util;
using System.IO;
namespace Dravario
{
    public class VERuntimeInfo
    {

        private string _DesktopName = "";
        private string _Junction_path = "";
        private string _Junction_ID = "";
        private string _AbsolutePath = "";
        private System.Guid _VEGuid = Guid.Empty;
        private VEState _VEState;
        private StorageNode _Node;
        /// <summary>
        /// Stays zero until SetJob is called, including on any object rebuilt from JSON.
        /// </summary>
        private IntPtr _JobHandle = IntPtr.Zero;

        public Guid VEGuid { get { return _VEGuid; } set { _VEGuid = value; } }
        public VEState VEState { get { return _VEState; } set { _VEState = value; } }
        public string DesktopName { get { return _DesktopName; } set { _DesktopName = value; } }
        public string Junction_path { get { return _Junction_path; } set { _Junction_path = value; } }
        public string Junction_ID { get { return _Junction_ID; } set { _Junction_ID = value; } }
        public string AbsolutePath { get { return _AbsolutePath; } set { _AbsolutePath = value; } }
        public StorageNode Node { get { return _Node; } set { _Node = value; } }
            

        public override string ToString()
        {
            return JsonSerialize();

        }

        public string JsonSerialize()
        {

            return JsonConvert.SerializeObject(this);
        }

        public IntPtr GetJob()
        {

            return _JobHandle;

        }
        public void SetJob(IntPtr JobHandle)
        {

            _JobHandle = JobHandle;

        }

        /// <summary>
        /// The job name is the desktop name, so changing DesktopName also changes this result.
        /// </summary>
        public string GetJobName()
        {
            return _DesktopName;
        }

        public string GetUserHiveName()
        {
            // The "D" format gives the hyphenated 36-character GUID, and the user name follows it
            // with no separator.
            return VEGuid.ToString("D") + System.Environment.UserName;
        }

        /// <summary>
        /// This is recomputed from Junction_path on each read, so a junction path of C:\ve gives
        /// C:\ve\Data. It is written to JSON but, having no setter, is not read back.
        /// </summary>
        public string VEDataPath { get { return Path.Combine(_Junction_path, "Data"); } }


        public static VERuntimeInfo JsonDeserialize(string SerializeString)
        {

            return JsonConvert.DeserializeObject<VERuntimeInfo>(SerializeString);

        }
    }
}
