/*
 * Fills the public bool and string fields of a derived options class from command-line arguments,
 * found by reflection. Parse walks the arguments; OptionPos strips the prefix, SplitOptionAndValue
 * splits off an inline value, and GetMemberField looks up the field. Plain words and unknown names
 * are skipped.
 */
using System;
using System.Reflection;

namespace BrilaLix.Common
{
    // Base of an options class that declares its options as public bool and string fields.
    public class GetOpt
    {
        public void Parse(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                // The prefix length is 2 for "--", 1 for "-" or "/", and 0 for a plain word, which
                // is skipped.
                int pos = OptionPos(args[i]);
                if (pos == 0)
                {
                    continue;
                }
                object value = null;
                string name = args[i].Substring(pos);
                // "--pf=C:\X" gives the name "pf" and the value "C:\X"; without '=' the value
                // stays null.
                SplitOptionAndValue(ref name, ref value);
                FieldInfo field = GetMemberField(name);
                if (field == null)
                {
                    continue;
                }
                // A bool is set to true even when an inline value is given, so "-s=false" still
                // sets it.
                if (field.FieldType == typeof(bool))
                {
                    field.SetValue(this, true);
                }
                else if (field.FieldType == typeof(string) && (value != null || i + 1 < args.Length))
                {
                    // Without an inline value, the next argument is taken and i moves past it so
                    // it is not parsed as an option. A string option given last is left unchanged.
                    field.SetValue(this, (value != null) ? value : args[++i]);
                }
            }
        }

        public int OptionPos(string arg)
        {
            if (arg.StartsWith("--"))
            {
                return 2;
            }
            if (arg.StartsWith("-") || arg.StartsWith("/"))
            {
                return 1;
            }
            return 0;
        }

        public void SplitOptionAndValue(ref string name, ref object value)
        {
            // Only the first '=' splits, so a value may itself contain '='.
            int index = name.IndexOf('=');
            if (index >= 0)
            {
                value = name.Substring(index + 1);
                name = name.Substring(0, index);
            }
        }

        public FieldInfo GetMemberField(string name)
        {
            // IgnoreCase lets "-COUNTRY" match the field country; only public instance fields
            // match, not properties.
            return GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        }
    }
}
