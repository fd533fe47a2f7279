/*
 * Holds the settings of one virtual drive: driver and image type, drive letter, image path, unit
 * number, file system, size, state and the hide and full-path flags. It converts them to and from
 * JSON with Json.NET. ToString serializes the public properties, not the private fields.
 * JsonDeserialize builds the object with the parameterless constructor and then sets properties,
 * so any property missing from the JSON keeps its constructor default.
 */
using System.ServiceModel;
using Newtonsoft.Json;
namespace Dravario
{
    public class VirtualHardware
    {
        VirtualDriverType _DriverType;
        VirtualImageFileType _ImageFileType;
        string _DriverLetter;
        string _Path;
        int _UnitNumber;
        string _FileSystem;
        long _Size;
        VirtualDiskState _DiskState;
        bool _IsFullPath;
        bool _IsHide;
        string _ReplaceDriverLetter;


        /// <summary>
        /// Defaults are a RAM disk with an ImDisk image on letter "X", an empty path, unit 0, NTFS,
        /// size 10 and the disabled state, not hidden. ReplaceDriverLetter holds the text "NULL",
        /// not a null reference.
        /// </summary>
        public VirtualHardware()
        {
            _DriverType = VirtualDriverType.DRIVE_RAMDISK;
            _ImageFileType = VirtualImageFileType.IMAGE_IMDISK;
            _DriverLetter = "X";
            _Path = "";
            _UnitNumber = 0;
            _FileSystem = "NTFS";
            _Size = 10;
            _DiskState = VirtualDiskState.STATE_DISABLE;
            _IsFullPath = false;
            _IsHide = false;
            _ReplaceDriverLetter = "NULL";
        }

        /// <summary>
        /// Every argument is stored unchanged, without validation, so null or empty letters and
        /// paths are accepted.
        /// </summary>
        public VirtualHardware(VirtualDriverType driverType, VirtualImageFileType imageFileType, string driverLetter, string path, int unitNumber, string fileSystem, long size, VirtualDiskState DiskState, bool IsFullPath, bool IsHide, string ReplaceDriverLetter)
        {
            _DriverType = driverType;
            _ImageFileType = imageFileType;
            _DriverLetter = driverLetter;
            _Path = path;
            _UnitNumber = unitNumber;
            _FileSystem = fileSystem;
            _Size = size;
            _DiskState = DiskState;
            _IsFullPath = IsFullPath;
            _IsHide = IsHide;
            _ReplaceDriverLetter = ReplaceDriverLetter;
        }

        /// <summary>
        /// Because ToString returns JSON, string concatenation and logging of this object show the
        /// JSON, and JsonDeserialize can read it back.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// The JSON literal null yields a null result, and malformed JSON makes Json.NET throw
        /// instead of returning a default object.
        /// </summary>
        public static VirtualHardware JsonDeserialize(string SerializeString)
        {
            return JsonConvert.DeserializeObject<VirtualHardware>(SerializeString);
        }

        public string ReplaceDriverLetter
        {
            get { return _ReplaceDriverLetter; }
            set { _ReplaceDriverLetter = value; }
        }

        public bool IsHide
        {
            get { return _IsHide; }
            set { _IsHide = value; }
        }

        public string FileSystem
        {
            get { return _FileSystem; }
            set { _FileSystem = value; }
        }

        public long Size
        {
            get { return _Size; }
            set { _Size = value; }
        }

        public VirtualDriverType DriverType
        {
            get { return _DriverType; }
            set { _DriverType = value; }
        }

        public VirtualImageFileType ImageFileType
        {
            get { return _ImageFileType; }
            set { _ImageFileType = value; }
        }

        public string DriverLetter
        {
            get { return _DriverLetter; }
            set { _DriverLetter = value; }
        }

        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }

        public int UnitNumber
        {
            get { return _UnitNumber; }
            set { _UnitNumber = value; }
        }

        /// <summary>
        /// Writes the same field as the UnitNumber setter. As a method it has no effect on
        /// serialization.
        /// </summary>
        public void RestUnitNumber(int UnitNumber)
        {
            _UnitNumber = UnitNumber;
        }

        public VirtualDiskState DiskState
        {
            get { return _DiskState; }
            set { _DiskState = value; }
        }

        public bool IsFullPath
        {
            get { return _IsFullPath; }
            set { _IsFullPath = value; }
        }
    }
}
