/*
 * A field that stores nothing: it ignores all data, and SetUndefined returns null instead of the
 * field itself.
 */
namespace Rendario.Chess.CADB
{
    public class NullField : Field
    {
        public NullField(FieldInfo fi): base(fi)
        {
        }

		public override Field SetUndefined() { return null; }

        public override  void FieldProcessor(int BaseType, byte[] data, string Param)
        { 
        }
    }
}
