using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;

using Solvelin.Ace.Cmd;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Generowanie kodu metody, kompilowanie i wywołanie metody. Wynik nie jest przetrzymywany w zestawie.
    /// </summary>
    public class LanralinMenuSourceManager
    {
        public LanralinMenuSourceManager(object o)
        {
            m_Object = o;
            SetSourceStart();
        }

        /// <summary>
        /// Tekst doklejanego przekazywanego kodu
        /// </summary>
        public string SourceCode
        {
            get { return m_SourceCode; }
        }

        /// <summary>
        /// Czy nie dodano żadnej metody
        /// </summary>
        public bool IsEmptySource
        {
            get { return m_MethodIdCounter == 0; }
        }

        /// <summary>
        /// Nazwa klasy do kompilowania (bez przestrzeni nazwy) 
        /// </summary>
        public string CompiledObjectName
        {
            get
            {
                // An empty name is only seen before SetSourceStart runs, which the constructor
                // always calls.
                if (m_CompiledObjectName == "")
                    return "OnFly";
                return m_CompiledObjectName;
            }
        }

        /// <summary>
        /// Wypelnienie SourceCode kodem poczatkowym klasy
        /// </summary>
        private void SetSourceStart()
        {
            string ot = LanralinMenuManager.GetObjectShortTypeName(m_Object);
            m_CompiledObjectName = "OnFly" + ot;
            // The class name and namespace are baked into this header here, so
            // CompiledObjectFullName must stay in step with NameSpace and m_CompiledObjectName or
            // InvokeMethodCode will not find the type.
            m_SourceCode =
@"using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Drawing;
namespace " + NameSpace + @"
{
    public class " + CompiledObjectName + @"
    {";
        }

        /// <summary>
        /// Generuje koniec pliku
        /// </summary>
        public void SetSourceEnd()
        {
            // Must be called exactly once, after the last AddMethod and before Compile; without it
            // the class and namespace braces stay open and compilation fails.
            m_SourceCode += @"
    }
}";
        }

        /// <summary>
        /// Dokleja kod metody. NameMethodExt będzie dodane do TypObiektu_NameMethodExt_IlośćMetod. 
        /// </summary>
        /// <returns>Nazwa metody</returns>
        public string AddMethod(string source, string methodNameExt)
        {
            string ot = m_Object.GetType().ToString();
            string ost = LanralinMenuManager.GetObjectShortTypeName(m_Object);
            // The counter is bumped before formatting, so the first method ends in _1 and names
            // stay unique even when the same methodNameExt is added twice. Example: a Form with
            // "Click" added twice gives Form_Click_1 and Form_Click_2, where Form is the short
            // type name.
            string eventName = string.Format("{0}_{1}_{2}", ost, methodNameExt, ++m_MethodIdCounter);
            m_AddedMethods.Add(eventName);

            // The snippet is pasted in verbatim, so a stray brace in it shifts the class structure
            // and the whole file fails to compile; the parameter is always named o.
            m_SourceCode +=
@"
            public void " + eventName + @"(" + ot + @" o)
            {
" + source + @"
            }";
            return eventName;
        }

        public bool WriteSourceToFile()
        {
            // The file name follows the compiled class name, so managers for different target
            // types write separate files while managers for the same type overwrite each other's.
            string p = Path.Combine("Compile", CompiledObjectName + ".cs");
            return Lanralin.AceFile.Instance.TryWriteUserFile(null, p, SourceCode);
        }

        /// <summary>
        /// Obiekt obecnie zbudowany. Null gdy niedostępny.
        /// </summary>
        public Assembly Assembly { get; private set; }

        /// <summary>
        /// Kompiluje i buduje obiekt. Przy źródle pustym zwraca null. Jesli sukces zwraca obiekt. Wyniki przechowuje w właściwości Assembly.
        /// </summary>
        public Assembly Compile()
        {
            // With no method added the class is left empty, so compiling is skipped and the
            // Assembly property keeps its previous value.
            if (IsEmptySource)
                return null;

            Assembly = LanralinCompiler.CompileAssembly(m_SourceCode, ReferencedAssemblies);
            // Only a non-empty error text is written, so errors.txt keeps the last failure until
            // another failure overwrites it.
            if (!string.IsNullOrEmpty(LanralinCompiler.LastError))
                Lanralin.AceFile.Instance.TryWriteUserFile(null, @"Compile\errors.txt", LanralinCompiler.LastError);
            return Assembly;
        }

        /// <summary>
        /// Kompiluje i buduje obiekt. Jesli sukces zwraca tryue. Wyniki przechowuje w właściwości Assembly.
        /// </summary>
        public bool CanCompile()
        {
            return Compile() != null;
        }

        public static string[] ReferencedAssemblies
        {
            get { return m_ReferencedAssemblies; }
        } 
        /// <summary>
        /// Names are resolved by the compiler against the framework and the application folder; a
        /// snippet using a type outside these assemblies fails to compile.
        /// </summary>
        public static string[] m_ReferencedAssemblies = new string[] {
            "System.dll",
            "mscorlib.dll",
            "System.Data.dll",
            "System.Drawing.dll",
            "System.Configuration.dll",
            "System.Core.dll",
            "System.Management.dll",
            "System.Runtime.Remoting.dll",
            "System.Windows.Forms.dll",
            "System.Xml.Linq.dll",
            "System.Xml.dll",
            "Lanralin.dll",
            "AceBase.dll",
            "LanralinElements.dll",
            "Mzi.dll",
            "AceSpreadCalc.dll",
            "AceExcelFile.dll",
            "AceHistRates.dll",
            "AceControls.dll",
            "SpreadSheetControl.Dll"
        };

        /// <summary>
        /// Sprawdza czy kod poprawnie kompiluje.
        /// </summary>
        public static bool SourceCodeCheckOk(object obj, string source) {
            // A throwaway manager is used so that the test method is neither added to nor compiled
            // with any real one.
            LanralinMenuSourceManager man = new LanralinMenuSourceManager(obj);
            man.AddMethod(source, "TestMethod");
            man.SetSourceEnd();

            return man.CanCompile();
        }

        /// <summary>
        /// Czyści pamięć podręczną kompilatora
        /// </summary>
        public static void ClearCompilerCache()
        {
            LanralinCompiler.ClearCompilerCache();
        }

        /// <summary>
        /// Czy metoda należy do managera
        /// </summary>
        public bool IsMethodBelong(string method)
        {
            return m_AddedMethods.Contains(method);
        }

        /// <summary>
        /// Kompiluje obiekt i wykonuje metodę o podanej nazwie.
        /// </summary>
        public bool InvokeMethodCode(string methodName)
        {
            // Each invocation recompiles the whole source; a failed compile leaves Assembly null
            // and the call returns false.
            Assembly x = Compile();
            if (x == null)
                return false;

            MethodInfo m;
            object obj;
            try
            {
                Type type = x.GetType(CompiledObjectFullName);
                obj = Activator.CreateInstance(type);
                // Both public and non-public instance methods are searched, though generated
                // methods are always public.
                m = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            }
            catch (Exception e) {
                Lanralin.Logger.WriteException(e);
                return false;
            }

            // A name that is not in this class gives a null MethodInfo, so the call returns false
            // instead of throwing.
            if (m == null || obj == null)
                return false;

            // check signature
            ParameterInfo[] par = m.GetParameters();
            // Types are compared by their full name strings, not by identity, because the compiled
            // assembly may load its own copy of the target's type; a method must take exactly one
            // parameter of the target's type and return void.
            if (par.Length != 1 || par[0].ParameterType.ToString() != m_Object.GetType().ToString() || m.ReturnParameter.ParameterType != typeof(void))
                return false;

            try
            {
                // Exceptions raised inside user code arrive wrapped by reflection and are logged
                // here, so a bad snippet never propagates to the menu caller.
                m.Invoke(obj, new object[] { m_Object });
            }
            catch (Exception e) {
                Lanralin.Logger.WriteException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pełna nazwa klasy skompilowanego obiektu 
        /// </summary>
        public string CompiledObjectFullName
        {
            get { return NameSpace + "." + CompiledObjectName; }
        }
        public string NameSpace
        {
            get { return "Solvelin.Ace.UI"; }
        }

        private object m_Object;
        private string m_SourceCode = "";
        private int m_MethodIdCounter;
        private Set<string> m_AddedMethods = new Set<string>();
        private string m_CompiledObjectName = "";
    }

    /// <summary>
    /// Informacje o menu, typu automenu i LanralinForm
    /// </summary>
    public class LanralinMenuInfo : ICloneable
    {
        public LanralinMenuInfo()
        {
        }

        /// <summary>Element niegłówny musi mieć nazwę, unikalną w wersji na obiekt.</summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>Tekst etykiety</summary>
        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        /// <summary>Ikonka</summary>
        public string Image
        {
            get { return m_Image; }
            set { m_Image = value; }
        }


        /// <summary>Ściezka do źródła kodu bezpiecznego który stwierdzi czy dlatnie aktywny</summary>
        public string Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>Ściezka do źródła kodu bezpiecznego który stwierdzi czy widoczne</summary>
        public string Available
        {
            get { return m_Available; }
            set { m_Available = value; }
        }

        /// <summary>Ściezka do źródła kodu bezpiecznego który stwierdzi czy zaznaczone/wciśnięte</summary>
        public string Checked
        {
            get { return m_Checked; }
            set { m_Checked = value; }
        }

        /// <summary>Ściezka do źródła kodu bezpiecznego który spowoduje akcję. Gdy null domyślnie do Name</summary>
        public string Command
        {
            // A null command falls back to Name, but an empty string does not, since only null
            // triggers the fallback.
            get { return m_Command ?? Name; }
            set { m_Command = value; }
        }

        /// <summary>Enalazek wybrania a nie bieżący. Tylko dla id_Menu_Copy, inne ignoruje</summary>
        public string Copy
        {
            get { return m_Copy; }
            set { m_Copy = value; }
        }

        /// <summary>Dodatkowe elementy zagłębienięte drzewa menu</summary>
        public LanralinMenuInfoList Items
        {
            get { return m_Items; }
            set { m_Items = value; }
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public virtual LanralinMenuInfo Clone()
        {
            // The copy is shallow: Items still points to the same list, so changes to nested items
            // show up in both the original and the clone.
            return (LanralinMenuInfo)this.MemberwiseClone();
        }

        private string m_Name = "";
        private string m_Text;
        private string m_Image;
        private string m_Enabled = "";
        private string m_Available = "";
        private string m_Checked = "";
        private string m_Command;
        private string m_Copy = "";
        private LanralinMenuInfoList m_Items = new LanralinMenuInfoList();
    }

    /// <summary>
    /// Informacje o menu, typu automenu i LanralinForm
    /// </summary>
    public class LanralinAutoMenuInfo : LanralinMenuInfo, ICloneable
    {
        public LanralinAutoMenuInfo()
        {
        }

        private string m_Call = "";
        /// <summary>
        /// Ściezka do listy relative dynamicznych elementów menu. Nazwa domyslna id_ExistingElements
        /// </summary>
        public string Call
        {
            get { return m_Call; }
            set { m_Call = value; }
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
        public override LanralinMenuInfo Clone()
        {
            // The override returns the derived type so that LanralinMenuInfoList.Clone keeps each
            // element's real type.
            return (LanralinAutoMenuInfo)this.MemberwiseClone();
        }

    }

    /// <summary>
    /// Informacje o menu, dynamicznym typu code
    /// </summary>
    public class LanralinCodeMenuInfo : LanralinMenuInfo, ICloneable
    {
        public LanralinCodeMenuInfo()
        {
            SourceCode = "";
        }

        /// <summary>Kod C# który spowoduje akcję. Do kompilacji</summary>
        public string SourceCode { get; set; }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public override LanralinMenuInfo Clone()
        {
            return (LanralinCodeMenuInfo)this.MemberwiseClone();
        }
    }

    public class LanralinMenuInfoList : List<LanralinMenuInfo>, ICloneable
    {
        object ICloneable.Clone()
        {
            return Clone();
        }

        public LanralinMenuInfoList Clone()
        {
            // Only the list is new; each element is cloned shallowly, so their nested Items lists
            // stay shared with the originals.
            LanralinMenuInfoList ri = new LanralinMenuInfoList();
            for (int i = 0; i < this.Count; i++)
                ri.Add(this[i].Clone());
            return ri;
        }

    } // class


    public class LanralinAttribsList : List<Dictionary<string, object>>
    {
    }


}
