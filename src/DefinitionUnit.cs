/*
 * Holds one parsed piece of a name definition: its UnitType, a width (-1 when unused), a serial
 * start number, and literal or date-field text.
 */
namespace PLMusicFileCollecter
{
    class DefinitionUnit
    {
        internal UnitType Type;     // タイプ
        internal int Length;        // 長さ
        internal int StartNum;      // 連番オブジェクトのみ
        internal string Text;       // 文字定義（タイプが text のみ有効）

        internal DefinitionUnit(UnitType type, int length, int startNum, string text)
        {
            Type = type;
            Length = length;
            StartNum = startNum;
            Text = text;
        }
    }
}
