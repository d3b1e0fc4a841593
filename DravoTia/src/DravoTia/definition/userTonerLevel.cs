/*
 * Holds one toner entry's level and maximum-level OID strings, plus its description and color.
 */
using System;

namespace DravoTia.definition
{
    [Serializable]
    public class userTonerLevel
    {
        public string oidTonerLevel { get; set; }
        public string oidTonerMaxLevel { get; set; }
        public string tonerDescription { get; set; }
        public string tonerColor { get; set; }
    }
}
