using System;

namespace Dravario
{
  /// <summary>
  /// Fields are set only in the constructor and read only through the getters, so a Version never
  /// changes once built. Inside namespace Dravario, the name Version means this class rather than
  /// System.Version.
  /// </summary>
  public class Version
  {
    private int _Major_Version_Number;       // Major version Number
    private int _Minor_Version_Number;       // Minor Version Number
    private int _Revision_Number;            // Revision Number
    private int _Build_Number;               // Build Number

    public Version(int Major_Version_Number, int Minor_Version_Number, int Revision_Number, int Build_Number)
    {
      this._Major_Version_Number = Major_Version_Number;
      this._Minor_Version_Number = Minor_Version_Number;
      this._Revision_Number = Revision_Number;
      this._Build_Number = Build_Number;
    }

    public int Major_Version_Number 
    {
      get
      {
        return (_Major_Version_Number); 
      }
    }

    public int Minor_Version_Number 
    {
      get
      {
        return ( _Minor_Version_Number); 
      }
    }

    public int Revision_Number
    {
      get
      {
        return (_Revision_Number); 
      }
    }

    public int Build_Number 
    {
      get
      {
        return (_Build_Number); 
      }
    }

    /// <summary>
    /// Pads to at least 2, 2, 4 and 4 digits but never truncates. For example, 0,5,1,0 gives
    /// "00.05.0001.0000" and a major of 123 gives "123".
    /// </summary>
    public override string ToString()
    {
      return (String.Format("{0:D2}.{1:D2}.{2:D4}.{3:D4}", this._Major_Version_Number,
          this._Minor_Version_Number, this._Revision_Number, this._Build_Number));
    }

    /// <summary>
    /// Builds a new instance on every call.
    /// </summary>
    public static Dravario.Version GetCurrentVersion()
    {
      return (new Version(0, 5, 1, 0));
    }
  }
}
