// Stand-in for the maker's Chukeh library (not to be had): a record of named values.
using System;
using System.Collections;

namespace Chukeh.Data
{
    public class CHash : Hashtable
    {
        public CHash() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>Parses "A=1,B=x" pairs; a value in single quotes (B='x''s', as SQL writes it) is taken without them.</summary>
        public CHash(string Pairs) : this()
        {
            foreach (string Pair in Base.ToString(Pairs).Split(','))
            {
                int Index = Pair.IndexOf('=');
                if (Index <= 0) continue;
                string Value = Pair.Substring(Index + 1);
                if (Value.Length > 1 && Value.StartsWith("'") && Value.EndsWith("'")) Value = Value.Substring(1, Value.Length - 2).Replace("''", "'");
                this[Pair.Substring(0, Index).Trim()] = Value;
            }
        }

        /// <summary>
        /// Add here overwrites the value of a key that is already present, unlike Hashtable.Add,
        /// which throws ArgumentException for a duplicate key.
        /// </summary>
        public override void Add(object Key, object Value)
        {
            this[Key] = Value;
        }

        public int GetInt(string Key) { return Base.ToInt(this[Key]); }
        public long GetLong(string Key) { return Base.ToLong(this[Key]); }
        public string GetString(string Key) { return Base.ToString(this[Key]); }
        public bool GetBool(string Key) { return Base.ToBool(this[Key]); }
        public DateTime GetDateTime(string Key) { return Base.ToDateTime(this[Key]); }
        public bool IsNull(string Key) { return Base.IsNull(this[Key]); }

        public void CopyByPrefix(string Prefix, ref CHash Hash)
        {
            foreach (DictionaryEntry Entry in this)
            {
                string Key = Entry.Key.ToString();
                if (Key.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)) Hash[Key.Substring(Prefix.Length)] = Entry.Value;
            }
        }

        public void UniteWith(CHash Hash)
        {
            foreach (DictionaryEntry Entry in Hash) this[Entry.Key] = Entry.Value;
        }
    }
}
