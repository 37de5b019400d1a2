/*
 * Plain data holder with five auto-properties and no logic: three strings, a Forms9Patch frame and
 * a flag named isPlayed.
 */
using System;

namespace HejSvenska4.Parts
{
    public class M7cObject
    {
        public String str
        {
            get;
            set;
        }

        public String sndUrl
        {
            get;
            set;
        }

        public Forms9Patch.Frame imgFrame
        {
            get;
            set;
        }

        public String objectId
        {
            get;
            set;
        }

        public Boolean isPlayed
        {
            get;
            set;
        }

    }
}
