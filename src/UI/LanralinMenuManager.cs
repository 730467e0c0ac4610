/*
 * Reads a menu definition XML from the application data folder into a dictionary keyed by control
 * name and then by component name. From that dictionary it builds WinForms context menus for a
 * given object, filling `$...$` placeholders from the object's properties and methods through
 * reflection. ShowMenu opens the menu and pumps messages until the menu closes, then returns the
 * command string of the clicked item. PerformMenuClick then either runs generated code through
 * LanralinMenuSourceManager or passes the command and its argument to a caller delegate. LoadMenus
 * must run first, or every menu comes back empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

using Lanralin;
using System.Reflection;
using Solvelin.Ace.Util;
using System.Drawing.Imaging;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Drawing.Design;
using System.Text.RegularExpressions;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Instance returns the one object created in the static constructor; the menu dictionary, the
    /// symbol table, the reused strip and the source manager all live on that object.
    /// </summary>
    public class LanralinMenuManager
    {
        private static LanralinMenuManager m_Instance;
        /// <summary>
        /// The four styles are passed together to MenuToolStripRenderer; SetItemDrawStyle copies
        /// only the plain style's colours onto each item.
        /// </summary>
        private DrawStyle m_Ds = new DrawStyle();
        private DrawStyle m_CheckedDs = new DrawStyle();
        private DrawStyle m_SelectedDs = new DrawStyle();
        private DrawStyle m_BorderDs = new DrawStyle();
        /// <summary>
        /// A bare file name; MenuFullFileName resolves it under the Menu folder of AceAppData.
        /// </summary>
        private string m_MenuFileName = "LanralinMenu.xml";

        /// <summary>
        /// Keyed by the controlname attribute; when two menu elements share a name, the first
        /// parsed one is kept and the later one is dropped.
        /// </summary>
        private Dictionary<string, ControlMenuInfo> m_MenuDictionary = new Dictionary<string, ControlMenuInfo>();
        /// <summary>
        /// Maps each symbol to the raw command attribute of its item; the first registration of a
        /// symbol wins, and LoadMenus does not clear this table.
        /// </summary>
        private Dictionary<string, string> m_SymbolToCommand = new Dictionary<string, string>();

        /// <summary>
        /// Set by GetControlMenu at the start of each menu element, so a copy item without a dot
        /// looks up components of the menu being parsed; it keeps its last value after parsing
        /// ends.
        /// </summary>
        private ControlMenuInfo m_CurrentControlMenuInfo;

        /// <summary>
        /// One strip reused for every build; its items and handlers are removed before it is filled
        /// again.
        /// </summary>
        private ContextMenuStrip m_MenuList;

        #region Source Code

        /// <summary>
        /// Recreated on every GetObjectMenus call, so PerformMenuClick checks commands against the
        /// code items of the most recently built menu only.
        /// </summary>
        LanralinMenuSourceManager m_SourceCodeManager;
                
        #endregion

        static LanralinMenuManager()
        {
            m_Instance = new LanralinMenuManager();
        }
        public static LanralinMenuManager Instance
        {
            get { return m_Instance; }
        }        

        public DrawStyle DrawStyle
        {
            get { return m_Ds; }
        }

        public DrawStyle CheckedDrawStyle
        {
            get { return m_CheckedDs; }
        }

        public DrawStyle SelectedDrawStyle
        {
            get { return m_SelectedDs;}
        }

        public DrawStyle BorderStyle
        {
            get { return m_BorderDs; }
        }
        /// <summary>
        /// Only the references are replaced; rebuilding the renderer of an existing strip applies
        /// the new looks, but items already created keep the back and fore colours they were given.
        /// </summary>
        public void SetDrawStyles(DrawStyle ds, DrawStyle check, DrawStyle selected, DrawStyle border)
        {
            m_Ds = ds;
            m_CheckedDs = check;
            m_SelectedDs = selected;
            m_BorderDs = border;
            if (m_MenuList != null)
                m_MenuList.Renderer = CreateMenuRenderer();
        }

        public 
             string MenuFileName
        {
            get
            {
                return m_MenuFileName;
            }
            set
            {
                m_MenuFileName = value;
            }
        }
        /// <summary>
        /// For example, with the default name the result is AceAppData, then Menu, then
        /// LanralinMenu.xml, joined by Path.Combine.
        /// </summary>
        private string MenuFullFileName
        {
             get
            {
                return Path.Combine(Lanralin.AceFile.Instance.AceAppData, @"Menu", m_MenuFileName);
            }
        }

        /// <summary>
        /// Returns false rather than throwing when the file is missing or cannot be parsed; the
        /// dictionary and the compiler cache are cleared first, so a failed load leaves no menus.
        /// </summary>
        public bool LoadMenus()
        {
            Logger.WriteInfo("Loading Menus ...");

            m_MenuDictionary.Clear();
             LanralinMenuSourceManager.ClearCompilerCache();

             string menufile = MenuFullFileName;
            if (!File.Exists(menufile))
            {
                Logger.WriteError("LanralinMenuManager: {0} is not found", menufile);
                return false;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(menufile);
                BuildMenuDictionary(doc);
                Logger.WriteInfo("Menus loaded ok.");
                return true;
            }
            catch (Exception e)
            {
                Logger.WriteException(e, string.Format(@"LanralinMenuManager: error on loading {0} file", menufile));
                return false;
            }
        }

        /// <summary>
        /// The root must be a top-level element named xmlmenu in any letter case; otherwise the
        /// AceException is caught by LoadMenus, which returns false.
        /// </summary>
        private void BuildMenuDictionary(XmlDocument doc)
        {
            XmlNode root = null;
            for (int i = 0; i < doc.ChildNodes.Count; i++)
            {
                if (doc.ChildNodes[i].Name.ToLower() != @"xmlmenu") continue;
                root = doc.ChildNodes[i];
                break;
            }
            if (root == null)
            {
                Logger.WriteError(@"Error on loading Menu xml file");
                throw new AceException(@"Error on loading Menu xml file");
            }
            ParseMenuNodes(root);
        }
        /// <summary>
        /// Entity references are recursed into, so menus from an included entity are parsed in
        /// place; comments, text and non-menu elements yield null and are skipped.
        /// </summary>
        private void ParseMenuNodes(XmlNode XmlMenus)
        {
            for (int i = 0; i < XmlMenus.ChildNodes.Count; i++)
            {
                XmlNode node = XmlMenus.ChildNodes[i];
                if (node is XmlEntityReference)
                {
                    ParseMenuNodes(node);
                    continue;
                }

                ControlMenuInfo controlMenuInfo = GetControlMenu(node);
                if ((controlMenuInfo != null) && (!m_MenuDictionary.ContainsKey(controlMenuInfo.Name)))
                    m_MenuDictionary.Add(controlMenuInfo.Name, controlMenuInfo);
            }
        }
        /// <summary>
        /// Assigning m_CurrentControlMenuInfo before reading children lets copy items inside this
        /// menu see components already added above them in the same element; a menu without
        /// controlname is dropped entirely.
        /// </summary>
        private ControlMenuInfo GetControlMenu(XmlNode node)
        {
            if (node.Name.ToLower() != @"menu")
                return null;
            ControlMenuInfo ret = new ControlMenuInfo();
            m_CurrentControlMenuInfo = ret;
            for (int j = 0; j < node.Attributes.Count; j++)
            {
                XmlAttribute attr = node.Attributes[j];
                if (attr.Name.ToLower() != @"controlname") continue;
                ret.Name = attr.Value;
                break;
            }
            if (string.IsNullOrEmpty(ret.Name)) 
                return null;
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                ComponentMenuInfo componentMenuInfo = GetComponetMenuInfo(node.ChildNodes[i]);
                if (componentMenuInfo == null) continue;
                // A repeated component name keeps the first definition.
                if (ret.Components.ContainsKey(componentMenuInfo.Name))
                    continue;
                ret.Components.Add(componentMenuInfo.Name, componentMenuInfo);
            }
            return ret; 
        }

        /// <summary>
        /// A missing name attribute leaves the key as an empty string. A child carrying a component
        /// attribute is replaced by the items of that component, spliced in at its position.
        /// </summary>
        private ComponentMenuInfo GetComponetMenuInfo(XmlNode node)
        {
            if (node.Name.ToLower() != @"component") 
                return null;
            ComponentMenuInfo ret = new ComponentMenuInfo();
            for (int j = 0; j < node.Attributes.Count; j++)
            {
                XmlAttribute attr = node.Attributes[j];
                if (attr.Name.ToLower() != @"name") continue;
                ret.Name = attr.Value;
                break;
            }
           
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                LanralinMenuInfo mi = GetMenuInfo(node.ChildNodes[i]);
                if (mi == null)
                    continue;

                if (!string.IsNullOrEmpty(mi.Copy))
                    AddComponentMenus(mi.Copy, ret.MenuInfoList);
                else
                    ret.MenuInfoList.Add(mi);
            }
            return ret;
        }
        /// <summary>
        /// Only item, autoitem, copyitem and codeitem are recognised. A copyitem becomes a plain
        /// LanralinMenuInfo whose component attribute makes the caller splice in that component's
        /// items.
        /// </summary>
        private LanralinMenuInfo GetMenuInfo(XmlNode node)
        {
            string name = node.Name.ToLower();
            if (name != @"item" && name != @"autoitem" && name != @"copyitem" && name != @"codeitem")
                return null;
            LanralinMenuInfo mi;
            if (name == @"autoitem")
                mi = new LanralinAutoMenuInfo();
            else if (name == @"codeitem")
                mi = new LanralinCodeMenuInfo();
            else
                mi = new LanralinMenuInfo();
            // The symbol is held until every attribute is read, because the command attribute may
            // come after it.
            string smbCmd = null;
            for (int j = 0; j < node.Attributes.Count; j++)
            {
                XmlAttribute attr = node.Attributes[j];
                string val = attr.Value;
                string attname = attr.Name.ToLower();
                switch (attname)
                {
                    case @"name":
                        mi.Name = val;
                        break;
                    case @"text":
                        mi.Text = val;
                        break;
                    case @"image":
                        mi.Image = val;
                        break;
                    case @"enabled":
                        mi.Enabled = val;
                        break;
                    case @"visible":
                    case @"available":
                        mi.Available = val;
                        break;
                    case @"checked":
                        mi.Checked = val;
                        break;
                    case @"command":
                        mi.Command = val;
                        break;
                    case @"symbol":
                        smbCmd = val;
                        break;
                    case @"component":
                        mi.Copy = val;
                        break;
                    // On a non-auto item, continue moves on to the next attribute, so call is
                    // ignored.
                    case @"call":
                        LanralinAutoMenuInfo autoMi = mi as LanralinAutoMenuInfo;
                        if (autoMi == null)
                            continue;
                        autoMi.Call = val;
                        break;
                }
            }
            // The symbol is bound to the raw command text, before any placeholder evaluation; the
            // command may be null if the element has no command attribute.
            if (!string.IsNullOrEmpty(smbCmd))
                SetSymbolCommand(smbCmd, mi.Command);
            // A code item takes its source from the child code element and never reads nested
            // items.
            LanralinCodeMenuInfo cMi = mi as LanralinCodeMenuInfo;
            if (cMi != null)
            {
                XmlNode codeNode = node.SelectSingleNode(@"code");
                if (codeNode != null)
                    cMi.SourceCode = codeNode.InnerText;
                // When the code is missing or blank, the item gets the same suffix GetErrorMenu
                // uses and is disabled, so it still shows but cannot be clicked.
                if (codeNode == null || string.IsNullOrEmpty(cMi.SourceCode.Trim()))
                {
                    cMi.SourceCode = "";
                    cMi.Text += " שגיאה"; ;
                    cMi.Enabled = @"false";
                }
                return cMi;
            }
            // Nested elements become submenu entries with the same copy splicing as components;
            // the recursion depth follows the XML nesting.
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                LanralinMenuInfo mi2 = GetMenuInfo(node.ChildNodes[i]);
                if (mi2 == null)
                    continue;
                if (!string.IsNullOrEmpty(mi2.Copy))
                    AddComponentMenus(mi2.Copy, mi.Items);
                else
                    mi.Items.Add(mi2);
            }
            return mi;
        }
        /// <summary>
        /// A name such as "Grid.Header" looks up component Header in control Grid's menu, while a
        /// plain name looks in the menu being parsed. "a.b.c" splits into three parts, is logged,
        /// and yields nothing. Every failed lookup returns null, which AddComponentMenus ignores.
        /// </summary>
        private LanralinMenuInfoList GetComponentMenuItems(string name)
        {
            ComponentMenuInfo cmi;
            if (name.Contains("."))
            {
                string[] parts = name.Split('.');
                if (parts.Length != 2)
                {
                    Lanralin.Logger.WriteError(@"LanralinMenuManager: CopyItem component {0} not exist", name);
                    return null;
                }
                string controlName = parts[0];
                name = parts[1];
                ControlMenuInfo cmenuinfo;
                if (!m_MenuDictionary.TryGetValue(controlName, out cmenuinfo))
                    return null;
                if (!cmenuinfo.Components.TryGetValue(name, out cmi))
                    return null;
            }
            else if (!m_CurrentControlMenuInfo.Components.TryGetValue(name, out cmi))
                return null; 

            return cmi.MenuInfoList.Clone();
        }
        /// <summary>
        /// Items are appended in order after those already present, so spliced items land where the
        /// copy item stood.
        /// </summary>
        private void MergeMenus(LanralinMenuInfoList baseList, LanralinMenuInfoList list)
        {
            for (int i = 0; i < list.Count; i++)
                baseList.Add(list[i]);
        }
        private void AddComponentMenus(string componentName, LanralinMenuInfoList baseList)
        {
            LanralinMenuInfoList copyList = GetComponentMenuItems(componentName);
            if (copyList == null)
                return;
            MergeMenus(baseList, copyList);
        }
        /// <summary>
        /// The lazy prefix and the final segment give the last dot-separated part; for example
        /// "Solvelin.Ace.UI.Foo" becomes "Foo". A type name without a dot is returned whole.
        /// </summary>
        public static string GetObjectShortTypeName(object obj)
        {
            string fullTypeName = obj.GetType().ToString();
            string ret = fullTypeName;
            Match m = Regex.Match(fullTypeName, @"^.*?\.([^\.]+)$");
            if (m.Success)
                ret = m.Groups[1].ToString();
            return ret;
        }

        public ContextMenuStrip GetObjectMenus(object obj, string component)
        {
            string controlName = GetObjectShortTypeName(obj);
            return GetObjectMenus(obj, controlName, component);
        }

        /// <summary>
        /// When the control or component is not defined, the reused strip is returned with no
        /// items.
        /// </summary>
        public ContextMenuStrip GetObjectMenus(object obj, string controlName,  string component)
        {
            if (m_MenuList == null)
            {
                m_MenuList = new ContextMenuStrip();
                m_MenuList.DropShadowEnabled = false;
                m_MenuList.Renderer = CreateMenuRenderer();
            }
            else
            {
                // Handlers are detached before Items.Clear because FreeMenusEvents finds them by
                // walking Items.
                FreeMenusEvents(m_MenuList);
                m_MenuList.Items.Clear();
            }
            m_MenuList.RightToLeft = RightToLeft.Yes;

            // A new source manager bound to obj collects the methods of this build's code items.
            m_SourceCodeManager = new LanralinMenuSourceManager(obj);

            ControlMenuInfo cmi;
            ComponentMenuInfo componentInfo;
            if (!m_MenuDictionary.TryGetValue(controlName, out cmi) ||
                !cmi.Components.TryGetValue(component, out componentInfo))
                return m_MenuList;
            
            for (int i = 0; i < componentInfo.MenuInfoList.Count; i++)
            {
                LanralinMenuInfo minfo = componentInfo.MenuInfoList[i];
                List<ToolStripItem> items = EvalMenuInfo(obj, minfo);
                for (int j = 0; j < items.Count; j++)
                {
                    m_MenuList.Items.Add(items[j]);
                }
            }
            // The source is closed and written out only when at least one code item added a
            // method.
            if (!m_SourceCodeManager.IsEmptySource)
            {
                m_SourceCodeManager.SetSourceEnd();
                m_SourceCodeManager.WriteSourceToFile();
            }

            return m_MenuList;
        }
        /// <summary>
        /// Walks the top-level items, skipping separators, and also detaches the Closed handler
        /// that ShowMenu attaches on each call.
        /// </summary>
        private void FreeMenusEvents(ContextMenuStrip cms)
        {
            for (int i = 0; i < cms.Items.Count; i++)
            {
                ToolStripMenuItem mi = cms.Items[i] as ToolStripMenuItem;
                if (mi == null)
                    continue;
                FreeMenusClickEvents(mi);
            }
            cms.Closed -= OnContextMenuStripClosed;
        }
        /// <summary>
        /// Recurses through submenus; entries that are not menu items become null and return
        /// immediately.
        /// </summary>
        private void FreeMenusClickEvents(ToolStripMenuItem mi)
        {
            if (mi == null)
                return;
            mi.Click -= OnMenuClick;
            for (int i = 0; i < mi.DropDownItems.Count; i++)
                FreeMenusClickEvents(mi.DropDownItems[i] as ToolStripMenuItem);
        }
        public ToolStripRenderer CreateMenuRenderer()
        {
            return new MenuToolStripRenderer(m_CheckedDs, m_SelectedDs, m_Ds, m_BorderDs);
        }
        private void SetItemDrawStyle(ToolStripItem item)
        {
            item.BackColor = m_Ds.BackColor;
            item.ForeColor = m_Ds.ForeColor;
        }
        private ToolStripMenuItem CreateNewItem()
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.ImageScaling = ToolStripItemImageScaling.None;
            SetItemDrawStyle(item);
            return item;
        }
        private ToolStripSeparator CreateNewSeparator()
        {
            ToolStripSeparator item = new ToolStripSeparator();
            SetItemDrawStyle(item);
            return item;
        }
        /// <summary>
        /// Uses the raw Text, so any placeholders appear as written, followed by the error suffix.
        /// </summary>
        private ToolStripItem GetErrorMenu(LanralinMenuInfo minfo)
        {
            ToolStripMenuItem d = CreateNewItem();
            d.Text = minfo.Text + " שגיאה";
            d.Enabled = false;
            return d;
        }
        /// <summary>
        /// Dispatches on the runtime type. Auto items can produce zero or many entries. Any
        /// exception during evaluation replaces the whole entry with one disabled error item, so an
        /// auto item that fails partway shows none of its generated entries.
        /// </summary>
        private List<ToolStripItem> EvalMenuInfo(object obj, LanralinMenuInfo minfo)
        {
            List<ToolStripItem> ret = new List<ToolStripItem>();
            LanralinAutoMenuInfo autoMinfo = minfo as LanralinAutoMenuInfo;
            LanralinCodeMenuInfo codeMinfo = minfo as LanralinCodeMenuInfo;

            try
            {
                if (autoMinfo != null)
                    ret = EvalLanralinAutoMenuInfo(obj, autoMinfo);
                else if (codeMinfo != null)
                {
                    ToolStripItem item = EvalLanralinCodeMenuInfo(obj, codeMinfo);
                    ret.Add(item);
                }
                else
                {
                    ToolStripItem item = EvalLanralinMenuInfo(obj, minfo);
                    ret.Add(item);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
                ret.Add(GetErrorMenu(minfo));
            }
            return ret;
        }
        private ToolStripItem EvalLanralinCodeMenuInfo(object obj, LanralinCodeMenuInfo codemi)
        {
            // The normal item is built first, so a valid code item gets the same name, text and
            // flags as a plain one.
            ToolStripItem mi = EvalLanralinMenuInfo(obj, codemi);

            // On failed validation the normal item is discarded for a disabled error item, and
            // its method is left out of the generated source.
            if (!LanralinMenuSourceManager.SourceCodeCheckOk(obj, codemi.SourceCode))
            {
                mi = GetErrorMenu(codemi);
            }
            else
            {
                mi.Tag = m_SourceCodeManager.AddMethod(codemi.SourceCode, codemi.Command);
            }
            return mi;
        }
        /// <summary>
        /// Placeholders in name, text, command and flags are evaluated against obj. An item whose
        /// text is "-" becomes a separator, and only its availability is evaluated.
        /// </summary>
        private ToolStripItem EvalLanralinMenuInfo(object obj, LanralinMenuInfo minfo)
        {
            bool res = false;

            if (minfo.Text == "-")
            {
                ToolStripSeparator sep2 = CreateNewSeparator();
                sep2.Name = minfo.Name;
                if (TryEvalBoolProperty(obj, minfo.Available, out res))
                    sep2.Available = res;
                return sep2;
            }

            ToolStripMenuItem dd = CreateNewItem();

            dd.Name = EvalProperty(obj, minfo.Name);
            dd.Text = EvalProperty(obj, minfo.Text);
            string cmd = EvalProperty(obj, minfo.Command);
            dd.Image = EvalImageProperty(minfo.Image);
            // Available starts true; a flag value that does not parse as a bool leaves the current
            // setting.
            dd.Available = true;
            if (TryEvalBoolProperty(obj, minfo.Available, out res))
                dd.Available = res;
            if (TryEvalBoolProperty(obj, minfo.Enabled, out res))
                dd.Enabled = res;
            // Checked is considered only for enabled items, and those items then toggle their
            // check state on click.
            if (dd.Enabled && TryEvalBoolProperty(obj, minfo.Checked, out res))
            {
                dd.Checked = res;
                dd.CheckOnClick = true;
            }
            for (int i = 0; i < minfo.Items.Count; i++)
            {
                List<ToolStripItem> items = EvalMenuInfo(obj, minfo.Items[i]);
                for (int j = 0; j < items.Count; j++)
                    dd.DropDownItems.Add(items[j]);
            }
            // Only leaf items carry the evaluated command in Tag and get the click handler; items
            // with children only open their submenu.
            if (minfo.Items.Count == 0)
            {
                dd.Tag = cmd;
                dd.Click += OnMenuClick;
            }
            return dd;
        }
        /// <summary>
        /// Finds an instance method, public or not, by name. An overloaded name makes GetMethod
        /// throw, which is caught and returns null, and exceptions thrown by the method are
        /// swallowed the same way.
        /// </summary>
        private static object InvokeMenuMethod(object obj, string methodName)
        {
            methodName -= (rx)@"\(([^)]*)\)" / "";
            string param1 = null;
            if (rx.subOK)
                param1 = rx.D1;
            MethodInfo mi;
            try
            {
                mi = obj.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            }
            catch
            {
                return null;
            }
            if (mi == null)
                return null;
            // With no argument text, the method must take no parameters; with one, it must take
            // exactly one, and receives the argument as a string.
            object [] parms;
            if (string.IsNullOrEmpty(param1))
            {
                if (mi.GetParameters().Length != 0)
                    return null;
                parms = new object[0];
            }
            else
            {
                if (mi.GetParameters().Length != 1)
                    return null;
                parms = new object[] { param1 };
            }

            try
            {
                return mi.Invoke(obj, parms);
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// The call method must return a LanralinAttribsList; each of its dictionaries becomes one
        /// menu item, and any other result, null or an empty list gives no items.
        /// </summary>
        private List<ToolStripItem> EvalLanralinAutoMenuInfo(object obj, LanralinAutoMenuInfo minfo)
        {
            List<ToolStripItem> ret = new List<ToolStripItem>();
            string methodName = minfo.Call;
            object objData = InvokeMenuMethod(obj, methodName);
            LanralinAttribsList itemsData = objData as LanralinAttribsList;
            if (itemsData == null || itemsData.Count == 0)
                return ret;
            for (int i = 0; i < itemsData.Count; i++)
            {
                Dictionary<string, object> itemData = itemsData[i];
                ToolStripMenuItem dd = EvalAutoProperty(obj, itemData); ;

                ret.Add(dd);
            }
            return ret;
        }
        /// <summary>
        /// A non-null "call" entry makes a nested auto item. Name, text and command are required
        /// and non-null, otherwise false is returned; the optional keys are converted with
        /// ToString.
        /// </summary>
        private bool DictionaryToLanralinMenuInfo(Dictionary<string, object> itemData, out LanralinMenuInfo minfo)
        {
            object oCallMethod;
            if (itemData.TryGetValue(@"call", out oCallMethod) && oCallMethod != null)
            {
                minfo = new LanralinAutoMenuInfo();
                (minfo as LanralinAutoMenuInfo).Call = oCallMethod.ToString();
            }
            else
                minfo = new LanralinMenuInfo();

            object oname;
            object oText;
            object oCommand;
            if (!itemData.TryGetValue(@"name", out oname) || oname == null ||
                !itemData.TryGetValue(@"text", out oText) || oText == null ||
                !itemData.TryGetValue(@"command", out oCommand) || oCommand == null)
                return false;
            minfo.Name = oname.ToString();
            minfo.Text = oText.ToString();
            minfo.Command = oCommand.ToString();
            
            object o;
            if (itemData.TryGetValue(@"available", out o) && o != null)
                minfo.Available = o.ToString();
            if (itemData.TryGetValue(@"enabled", out o) && o != null)
                minfo.Enabled = o.ToString();
            if (itemData.TryGetValue(@"checked", out o) && o != null)
                minfo.Checked = o.ToString();
            if (itemData.TryGetValue(@"image", out o) && o != null)
                minfo.Image = o.ToString();
            return true;
        }

        /// <summary>
        /// A false return from DictionaryToLanralinMenuInfo throws, which EvalMenuInfo turns into
        /// an error item.
        /// </summary>
        private ToolStripMenuItem EvalAutoProperty(object obj, Dictionary<string, object> itemData)
        {
            LanralinMenuInfo minfo;
            if (!DictionaryToLanralinMenuInfo(itemData, out minfo))
                throw new AceException("LanralinMenuManager.EvalAutoProperty: missing name or text values");


            ToolStripMenuItem dd = CreateNewItem();
            dd.Name = EvalProperty(obj, minfo.Name);
            dd.Text = EvalProperty(obj, minfo.Text);
            string cmd = EvalProperty(obj, minfo.Command);
                        
            bool b = false;
            // Flags are resolved against itemData rather than obj. For example, "$ison" with
            // itemData["ison"] = true gives "True", which parses as true.
            if (TryEvalBoolAutoProperty(itemData, minfo.Available, out b))
                dd.Available = b;
            if (TryEvalBoolAutoProperty(itemData, minfo.Enabled, out b))
                dd.Enabled = b;
            if (TryEvalBoolAutoProperty(itemData, minfo.Checked, out b))
            {
                dd.Checked = b;
                dd.CheckOnClick = true;
            }


            // The image entry may be an Image used as is, or text passed to ImageLoader.
            object oImage=null;
            if (itemData.TryGetValue(@"image", out oImage) && oImage!= null)
            {
                Image img = oImage as Image;
                if (img != null)
                    dd.Image = img;
                else
                    dd.Image = EvalImageProperty(oImage.ToString());
            }

            // The flag marks an item that received children, so the click handler is skipped. A
            // nested call is evaluated against the same obj and adds its generated items as a
            // submenu.
            bool isEmpty = false;
            if (minfo as LanralinAutoMenuInfo != null)
            {
                List<ToolStripItem> items = EvalMenuInfo(obj, minfo);
                for (int j = 0; j < items.Count; j++)
                    dd.DropDownItems.Add(items[j]);              
                isEmpty = true;
            }
            object oitems;
            // An items entry that holds a LanralinMenuInfoList adds static children; a value of
            // another type is ignored.
            if (itemData.TryGetValue(@"items", out oitems))
            {
                LanralinMenuInfoList items = oitems as LanralinMenuInfoList;
                if (items != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        List<ToolStripItem> inner_items = EvalMenuInfo(obj, items[i]);
                        for (int j = 0; j < inner_items.Count; j++)
                            dd.DropDownItems.Add(inner_items[j]);
                    }
                    isEmpty = true;
                }
            }
            if (!isEmpty)
            {
                dd.Tag = cmd;
                dd.Click += OnMenuClick;
            }
            return dd;
        }
        /// <summary>
        /// Only the first $name is replaced, and the name is lowercased before lookup, so
        /// dictionary keys must be lowercase to match; for example "$Enabled" looks up "enabled".
        /// An unknown key leaves the text unchanged.
        /// </summary>
        private string EvalAutoProperty(Dictionary<string, object> itemData, string val)
        {
            if (string.IsNullOrEmpty(val))
                return string.Empty;
            string ret = val;
            Match m = Regex.Match(ret, @"\$(?<prop>[^\s^\(^\)]+)");
            if (m.Success)
            {
                string prop = m.Groups["prop"].Value.ToLower();
                string val2replace = m.Groups[0].Value;
                object o;
                if (itemData.TryGetValue(prop, out o))
                    ret = ret.Replace(val2replace, o.ToString());
            }
            return ret;
        }
        private bool TryEvalBoolAutoProperty(Dictionary<string, object> itemData, string val, out bool ret)
        {
            string s = EvalAutoProperty(itemData, val);
            return bool.TryParse(s, out ret);
        }
        /// <summary>
        /// Returns null when the name is empty or no such instance property exists; exceptions from
        /// the getter propagate.
        /// </summary>
        public static object GetPropertyValue(object obj, string prop)
        {
            if (string.IsNullOrEmpty(prop))
                return null;
            PropertyInfo pi = obj.GetType().GetProperty(prop, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (pi == null)
                return null;
            return pi.GetValue(obj, null);
        }
        /// <summary>
        /// A $Prop$ with no "(" or "$" inside reads a property; otherwise $Method(arg)$ calls a
        /// method. Only the first match is replaced. For example, "!$IsReadOnly$" with IsReadOnly
        /// true becomes "False", and "$GetCount(x)$" calls GetCount("x"). When the value is null,
        /// the text comes back unchanged, still holding its $ marks.
        /// </summary>
        private static string EvalProperty(object obj, string val)
        {
            if (string.IsNullOrEmpty(val))
                return string.Empty;
            string ret = val;

            string propName = null;
            string methodName = null;
            string val2Replace=null;
            string not = null;

            Match m = Regex.Match(ret, @"(?<not>!)?\$(?<prop>[^\(\$]+)\$");
            if (m.Success)
            {
                propName = m.Groups["prop"].Value;
                not = m.Groups["not"].Value;
                val2Replace = m.Groups[0].Value;
            }
            else
            {
                m = Regex.Match(ret, @"(!)?\$([^$]+)\$");
                if (m.Success)
                {
                    methodName = m.Groups[2].Value;
                    not = m.Groups[1].Value;
                    val2Replace = m.Groups[0].Value;
                }
            }

            object o = null;
            if (!string.IsNullOrEmpty(propName))
            {
                o = GetPropertyValue(obj, propName);
            }
            else if (!string.IsNullOrEmpty(methodName))
            {
                o = InvokeMenuMethod(obj, methodName);
            }
            if (o == null)
                return ret;
            
            string propVal = o.ToString();
            // The "!" inverts only bool values; for any other value it is kept as a prefix of the
            // result.
            if (o is bool && !string.IsNullOrEmpty(not))
                propVal = (!(bool)o).ToString();
            else
                propVal = not + propVal;
            ret = ret.Replace(val2Replace, propVal);
            return ret;
        }

        public static bool TryEvalBoolProperty(object obj, string val, out bool ret)
        {
            if (val != null && val == (rx)(rx_i)@"^true$")
            {
                ret = true;
                return true;
            }
            if (val != null && val == (rx)(rx_i)@"^false$")
            {
                ret = false;
                return true;
            }
            // Other text is evaluated and then parsed. A false return means the caller keeps its
            // default, and ret is then false.
            string s = EvalProperty(obj, val);
            return bool.TryParse(s, out ret);
        }
        private Image EvalImageProperty(string val)
        {
            return ImageLoader.Load(val);
        }


        /// <summary>
        /// Written by OnMenuClick while ShowMenu waits, and returned once the menu closes.
        /// </summary>
        private string m_ClickedCommand;
        /// <summary>
        /// Makes a nested ShowMenu call return "" at once instead of rebuilding the strip that is
        /// open.
        /// </summary>
        private bool m_InShowMenu = false;
        /// <summary>
        /// Runs during the DoEvents loop; an item without a Tag records an empty command, and the
        /// last click before closing wins.
        /// </summary>
        private void OnMenuClick(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            if (mi == null || mi.Tag == null)
            {
                m_ClickedCommand = "";
                return;
            }
            m_ClickedCommand = mi.Tag.ToString();
        }
        public string ShowMenu(object obj, string component, Point at)
        {
            string controlName = GetObjectShortTypeName(obj);
            return ShowMenu(null, obj, controlName, component, at);
        }
        public string ShowMenu(object obj, string controlName, string component, Point at)
        {
            return ShowMenu(null, obj, controlName, component, at);
        }
        public string ShowMenu(Control control, object obj, string component, Point at)
        {
            string controlName = GetObjectShortTypeName(obj);
            return ShowMenu(control, obj, controlName, component, at);
        }
        ContextMenuStrip m_ContextMenuStrip;
        /// <summary>
        /// Builds the menu, shows it, waits, then clears it and returns the command of the clicked
        /// item, or "" when nothing was clicked, the menu was empty, or the call was nested.
        /// </summary>
        public string ShowMenu(Control control, object obj, string controlName, string component, Point at)
        {
            if (m_InShowMenu) 
                return "";
            m_InShowMenu = true;
            m_ClickedCommand = @"";
            ContextMenuStrip cms = GetObjectMenus(obj, controlName, component);

            // Closed must be attached before Show, because the wait loop ends when this handler
            // clears the flag, or when the menu is no longer shown.
            cms.Closed += OnContextMenuStripClosed;
            // When no control is given, obj itself is used as the owner if it is a Control;
            // otherwise the menu is shown at screen coordinates.
            if (control == null)
                control = obj as Control;

            m_ContextMenuStrip = cms;
            // An empty menu is never shown, so the call returns "" without waiting.
            if (cms.Items.Count > 0)
            {
                try
                {
                    // Set before Show, so a menu that closes during Show is not waited for.
                    m_WaitingForClosingMenu = true;
                    if (control == null)
                        cms.Show(at.X, at.Y);
                    else
                        cms.Show(control, at.X, at.Y);
                    WaitForClosingMenu();
                }
                catch
                {
                    // If Show throws, the flag is cleared and the cleanup below still runs.
                    m_WaitingForClosingMenu = false;
                }
            }
            m_InShowMenu = false;
            // Clearing after every show leaves the shared strip empty; m_MenuList still refers to
            // the same strip.
            FreeMenusEvents(m_ContextMenuStrip);
            m_ContextMenuStrip.Items.Clear();
            m_ContextMenuStrip = null;
            return m_ClickedCommand;
        }

        /// <summary>
        /// Set true just before Show, and cleared by the Closed handler or by the catch in
        /// ShowMenu.
        /// </summary>
        bool m_WaitingForClosingMenu;
        private void OnContextMenuStripClosed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            m_WaitingForClosingMenu = false;
        }
        private void WaitForClosingMenu()
        {
            // Busy loop with DoEvents. It runs on the UI thread and exits through
            // OnContextMenuStripClosed, or at once when the menu did not open.
            while (m_WaitingForClosingMenu && m_ContextMenuStrip.Visible)
            {
                Application.DoEvents();
            }
        }
        /// <summary>
        /// Acts only while ShowMenu is running; Close raises Closed, which ends the wait loop.
        /// </summary>
        public void CloseOpenedMenu()
        {
            if (!m_InShowMenu)
                return;
            if (m_ContextMenuStrip != null && !m_ContextMenuStrip.IsDisposed)
                m_ContextMenuStrip.Close();
        }
        public delegate void MenuClickDelegate(string component, string cmd, string parm);
        /// <summary>
        /// Both overloads go through Instance rather than this, then dispatch whatever command came
        /// back, including an empty one.
        /// </summary>
        public virtual void ShowMenu(object obj, string component, Point at, MenuClickDelegate menuClickDelegate)
        {
            string cmd = Instance.ShowMenu(obj, component, at);
            PerformMenuClick(component, at, cmd, menuClickDelegate);
        }
        public virtual void ShowMenu(Control c, object obj, string component, Point at, MenuClickDelegate menuClickDelegate)
        {
            string cmd = Instance.ShowMenu(c, obj, component, at);
            PerformMenuClick(component, at, cmd, menuClickDelegate);
        }

        /// <summary>
        /// The greedy pattern takes everything from the first "(" to the last ")"; for example
        /// "Open(a)" gives cmd "Open" and parm "a". Commands that belong to the generated code run
        /// there, and the delegate is not called.
        /// </summary>
        public virtual void PerformMenuClick(string component, Point at, string cmd, MenuClickDelegate menuClickDelegate)
        {
            string parm = "";
            Match m = Regex.Match(cmd, @"\((.*)\)");
            if (m.Success)
            {
                parm = m.Groups[1].Value.Trim();
                string v2r = m.Groups[0].Value;
                cmd = cmd.Replace(v2r, "");
            }
            if (m_SourceCodeManager.IsMethodBelong(cmd))
            {
                bool rslt = m_SourceCodeManager.InvokeMethodCode(cmd);
                if (!rslt)
                    Logger.WriteError(@"Could not perform code");
                return;
            }
            menuClickDelegate(component, cmd, parm);
        }


        /// <summary>
        /// The symbol attribute is a comma-separated list; entries are trimmed, empty ones are
        /// skipped, and an already registered symbol keeps its first command.
        /// </summary>
        private void SetSymbolCommand(string symbol, string cmd)
        {
            string[] symbols = symbol.Split(',');
            foreach (string s in symbols)
            {
                string smb = s.Trim();
                if (string.IsNullOrEmpty(smb))
                    continue;
                if (m_SymbolToCommand.ContainsKey(smb))
                {
                    Logger.WriteVerbose("Symbol {0} already exist, {1} ignored", smb, cmd);
                    continue;
                }
                m_SymbolToCommand[smb] = cmd;
            }
            
        }
        /// <summary>
        /// Looks symbols up with the dictionary's default case-sensitive comparison.
        /// </summary>
        public bool TryGetSymbolCommand(string symbol, out  string cmd)
        {
            return m_SymbolToCommand.TryGetValue(symbol, out cmd);
        }
        #region Internal classes
        /// <summary>
        /// One menu element: its controlname and its components keyed by name.
        /// </summary>
        private class ControlMenuInfo
        {
            public ControlMenuInfo()
            {
                Name = string.Empty;
                Components = new Dictionary<string, ComponentMenuInfo>();
            }
            public string Name { get; set; }
            public Dictionary<string, ComponentMenuInfo> Components { get; set; }
        }
        /// <summary>
        /// A component's top-level items, in order, with copy items already expanded.
        /// </summary>
        private class ComponentMenuInfo
        {
            public ComponentMenuInfo()
            {
                Name = string.Empty;
                MenuInfoList = new LanralinMenuInfoList();
            }
            public string Name { get; set; }
            public LanralinMenuInfoList MenuInfoList { get; set; }
        }
        #endregion
    }
}
