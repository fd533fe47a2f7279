/*
 * Holds one lazily created store of Resolution values keyed by Guid; the constructor is private
 * and empty, so UniqueInstance is the only way in, and Res hands out the shared dictionary itself
 * for callers to fill and read.
 */
using System;
using System.Collections.Generic;
using DravaRio.Logging;

namespace Dravario
{
    public class SystemInfo
    {
        private static readonly Logger log = new Logger();
        private static SystemInfo _UniqueInstance = null;

        private Dictionary<Guid, Resolution> _Res = new Dictionary<Guid, Resolution>();

        
        SystemInfo()
        {

        }




        public static SystemInfo UniqueInstance
        {
            get
            {
                if(_UniqueInstance == null)
                {
                    _UniqueInstance = new SystemInfo();
                }
                return _UniqueInstance;
            }
        }


        public Dictionary<Guid, Resolution> Res
        {
            get { return _Res; }
        }

    }
}
