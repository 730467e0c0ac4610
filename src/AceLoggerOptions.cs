/*
 * Exposes the logger settings as saveable, editable properties. Most properties hold no state of
 * their own: their getters and setters read and write the static settings of Logger and
 * System.Diagnostics.Trace, so every instance shows and changes the same global values. The memory
 * debug mode is the exception. MemoryInfo keeps it in a field and pushes it to Logger.DebugMode
 * whenever it is set, and SetMemDebugMode can apply it again later.
 */
using System.Diagnostics;
using System.ComponentModel;
using Lanralin;


namespace Solvelin.Ace
{
    [AceObjectImage("Solvelin.Ace.UI.Resources.log.png;Mzi")]
    [SaveAsElement]
    public class AceLoggerOptions : MziObjectNoId
    {
        /// <summary>
        /// Only this setting is stored locally, so MemoryInfo reports the last value given to it
        /// even if Logger.DebugMode was changed elsewhere since.
        /// </summary>
        Logger.MemDebugMode m_DebugMode;

        public AceLoggerOptions()
        {
            // Because the setters write straight through to Logger, every construction resets the
            // global file and screen verbosity to Information, replacing any level set earlier.
            FileVerbosity = SourceLevels.Information;
            ScreenVerbosity = SourceLevels.Information;
        }

        public override string ToString()
        {
            return "לוג";
        }

        public override string Caption
        {
            get { return ToString(); }
            set { }
        }

        [GlobalizedCategory("Properties"), GlobalizedDisplayName("רמת מלל קובץ")]
        [DefaultValue(SourceLevels.Information), Saveable()]
        public SourceLevels FileVerbosity
        {
            get { return Logger.FileVerbosity; }
            set { Lanralin.Logger.FileVerbosity = value; }
        }

        [DefaultValue(SourceLevels.Information), Saveable()]
        public SourceLevels ScreenVerbosity
        {
            get { return Lanralin.Logger.ScreenVerbosity; }
            set { Lanralin.Logger.ScreenVerbosity = value; }
        }

        [Saveable]
        [DefaultValue(Lanralin.Logger.RenameType.OneFile)]
        [GlobalizedCategory("Properties"), GlobalizedDisplayName("שינוי שם קובץ")]
        private Lanralin.Logger.RenameType RenameType
        {
            get { return Lanralin.Logger.FileRenameType; }
            set { Lanralin.Logger.FileRenameType = value; }
        }

        [DefaultValue(Lanralin.Logger.MemDebugMode.Off)]
        [Saveable]
        public Logger.MemDebugMode MemoryInfo
        {
            get
            {
                return m_DebugMode;
            }
            set
            {
                m_DebugMode = value;
                Logger.DebugMode = value;
            }
        }

        public void SetMemDebugMode()
        {
            Logger.DebugMode = m_DebugMode;
        }

        [Saveable]
        [GlobalizedCategory("Properties"), GlobalizedDisplayName("שמור על קובץ הלוג מעודכן")]
        public bool LoggerAutoFlush
        {
            get { return System.Diagnostics.Trace.AutoFlush; }
            set { System.Diagnostics.Trace.AutoFlush = value; }
        }
    }
}
