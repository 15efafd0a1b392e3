/*
 * Holds text decoded from raw field bytes, with null meaning undefined. For base type 0, nonempty
 * data is turned into a string. Empty data clears the value.
 */
using System;

namespace Rendario.Chess.CADB
{
    public class VarStringField : Field
    {
        private string Value;

        public VarStringField(FieldInfo fi): base(fi)
        {
        }

        public override Field SetUndefined()
        {
            this.Value = null;
            return this;
        }

        public override bool IsUndefined()
        {
            return this.Value == null;
        }

        public override void FieldProcessor(int BaseType, byte[] data, string Param)
        {
            // Base types at or above the supported count throw; other nonzero types leave Value as
            // it was.
            if (BaseType >= BaseCollection.NBaseTypes)
                throw ( new Exception("Unsupported base type"));

            switch (BaseType)
            {
                case 0:
                    // Empty data gives null rather than "", so an empty string is never stored.
                    if (data.Length > 0)
                    {
                        // Each byte becomes the char with the same code, one byte per char: {0x41,
                        // 0x42} gives "AB". There is no multibyte decoding.
                        char [] chars = new char[data.Length];
                        for (int i = 0; i < data.Length; i++)
                            chars[i] = (char)data[i];
                        this.Value = new string(chars);
                    }
                    else
                        this.SetUndefined();
                    break;
            }
        }

        /// <summary>
        /// Returns null while the field is undefined.
        /// </summary>
        public string Text
        {
            get
            {
                return Value;
            }
        }
    }
}
