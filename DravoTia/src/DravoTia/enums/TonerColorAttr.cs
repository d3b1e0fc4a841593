/*
 * Attaches an integer code and a web colour string to TONERCOLOR enum members through a custom
 * attribute, then uses reflection to convert between members, their names and those codes. Lookups
 * from a code scan every member name in declaration order and read each field's attribute, falling
 * back to unknownColor when nothing matches.
 */
using System;

namespace DravoTia.enums {
    public class TonerColorAttr : Attribute
    {        
        public int Value { get; private set; }
        public string WebColor { get; private set; }
        public TonerColorAttr(int value, string color)
        {
            Value = value;        		
            WebColor = color;
        }
    } 

    public static class TonerColor {       

        private static TonerColorAttr GetAttr(enums.TONERCOLOR tc)
        {
            return (TonerColorAttr)Attribute.GetCustomAttribute(GetFieldInfo(tc), typeof(TonerColorAttr));
        }

        private static System.Reflection.FieldInfo GetFieldInfo(enums.TONERCOLOR tc)
        {
            var name = Enum.GetName(typeof(enums.TONERCOLOR), tc);
            // Enum.GetName returns null for a number that matches no member, such as
            // (TONERCOLOR)999, so the unknownColor field's attribute is read instead.
            if (name == null) //this should never happen or unit test failed
                name = "unknownColor";

            return typeof(enums.TONERCOLOR).GetField(name);
        }

        public static TONERCOLOR get(int tc) {
            TONERCOLOR result = TONERCOLOR.unknownColor; // Nicht gefunden Rückfallende
            string[] TonerColorEntries = Enum.GetNames(typeof(TONERCOLOR));

            // The loop never breaks on a match, so if two members share a Value, the
            // later-declared one wins.
            for (int i = 0; i < TonerColorEntries.Length; i++) {
                TonerColorAttr checkColors = (TonerColorAttr)Attribute.GetCustomAttribute(typeof(TONERCOLOR).GetField(TonerColorEntries[i]), typeof(TonerColorAttr));
                if (checkColors.Value==tc) result = (TONERCOLOR)(Enum.Parse(typeof(TONERCOLOR), TonerColorEntries[i]));
            }
            return result;
        }

        public static string getName(int tc) {
            string result = "unknownColor"; // Nicht gefunden Rückfallende
            string[] TonerColorEntries = Enum.GetNames(typeof(TONERCOLOR));

            for (int i = 0; i < TonerColorEntries.Length; i++) {
                TonerColorAttr checkColors = (TonerColorAttr)Attribute.GetCustomAttribute(typeof(TONERCOLOR).GetField(TonerColorEntries[i]), typeof(TonerColorAttr));
                // Same scan as get, returning the member name instead, so duplicate codes also
                // yield the last name.
                if (checkColors.Value==tc) result = TonerColorEntries[i];
            }
            return result;
        }

        public static int getValue(TONERCOLOR tc)
        {
            return GetAttr(tc).Value;
        }

        public static int getValue(string name) {
            // GetField matches the name case-sensitively, so the name must match a member's
            // spelling exactly.
            return ((TonerColorAttr)Attribute.GetCustomAttribute(typeof(TONERCOLOR).GetField(name), typeof(TonerColorAttr))).Value;
        }
    }
}
