/*
 * Hosts a CefSharp Chromium browser as a rich-text note editor inside a WPF user control and
 * bridges its toolbar to the editor page's script object named application. SetHtml fills the
 * Editor page template with the note body and loads it. Toolbar clicks and combo changes become
 * script calls, mostly through ExecuteCmd. The page reaches back through the "cs" bound object,
 * and after the first frame load a 200 ms timer runs application.findState; state pushed into
 * JsTimeToCallCSharp updates the toolbar under the JsCallbacking flag. Attachments are kept by
 * hash in Attachmemts and tags in TagMap, mirrored by TagEditUC chips; uploads, downloads, saves
 * and new tags go to the host as events.
 */
using CefSharp;
using CefSharp.WinForms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Q.Editor.Models;
using Q.MainExecute.Models;
using Q.MainExecute.Services.Ex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Q.MainExecute.Services;
using Q.MainExecute.Views;
using GalaSoft.MvvmLight.Messaging;

namespace Q.Editor.Views
{
    /// <summary>
    /// HtmlEditors.xaml 的交互逻辑
    /// </summary>
    public partial class HtmlEditors : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set only while JsTimeToCallCSharp writes page state into the toolbar controls.
        /// ExecuteCmd and ComLineHeight_SelectionChanged return early while it is set, so selection
        /// changes made by code are not sent back to the page as new commands.
        /// </summary>
        bool JsCallbacking = false;
        /// <summary>
        /// 附件集合
        /// </summary>
        public UpdateEditorAttachDictionary Attachmemts { get; private set; }

        /// <summary>
        /// Starts true in the constructor. SetHtml clears it before loading, and
        /// CurrentWebBrowser_FrameLoadEnd sets it again once its script calls have finished.
        /// </summary>
        public bool IsChanged { get; internal set; }

        /// <summary>
        /// 编辑的内容为HTML
        /// </summary>
        public bool IsHtml { get; set; }

        /// <summary>
        /// 是否在全屏编辑窗口中
        /// </summary>
        public bool IsFullscreenEditor
        {
            get { return (bool)GetValue(IsFullscreenEditorProperty); }
            set { SetValue(IsFullscreenEditorProperty, value); }
        }

        public static readonly DependencyProperty IsFullscreenEditorProperty =
           DependencyProperty.Register("IsFullscreenEditor", typeof(bool), typeof(HtmlEditors), new PropertyMetadata(false));

        /// <summary>
        /// 下载附件（用户手动下载一个未下载的附件）
        /// </summary>
        public event EventHandler<string> Downloading;
        /// <summary>
        /// 响应上传事件
        /// </summary>
        public event EventHandler<string> UploadAttachment;
        /// <summary>
        /// 添加一个自定义标签
        /// </summary>
        public event EventHandler<string> AddNewCustomTag;
        /// <summary>
        /// 保存
        /// </summary>
        public event EventHandler KbSaving;

        /// <summary>
        /// Created on the first FrameLoadEnd and null until then, which is why Loaded and Unloaded
        /// use ?. on it.
        /// </summary>
        System.Timers.Timer stateTimer;

        public HtmlEditors()
        {
            Attachmemts = new UpdateEditorAttachDictionary();
            IsChanged = true;
            TagMap = new Dictionary<long, string>();
            // Seeding the timestamp with the construction time means a not-found tip raised within
            // 100 ms of construction is suppressed.
            lastFindTipTime = DateTime.Now;
            InitializeComponent();
            InitCEF();

            Loaded += HtmlEditors_Loaded;
            // Stops the polling timer while the control is off-screen, so no state scripts run
            // against a browser that is not shown. HtmlEditors_Loaded restarts it.
            Unloaded += (s, e) => stateTimer?.Stop();
        }

        DateTime lastFindTipTime;
        /// <summary>
        /// Runs on every Loaded. A non-empty font family combo shows that setup has already run, so
        /// combo filling, JS binding, handler hookup and event subscriptions happen once per
        /// instance. Only the timer restart repeats on each load.
        /// </summary>
        private void HtmlEditors_Loaded(object sender, RoutedEventArgs e)
        {
            //再次载入时恢复卸载时停下的定时器检查
            stateTimer?.Start();

            //初始化
            if (comFontFamily.Items.Count != 0)
            {
                return;
            }

            foreach (var f in Font.FontFamilyList)
            {
                comFontFamily.Items.Add(f);
            }
            foreach (var f in Font.FontSizeList)
            {
                comFontSize.Items.Add(f);
            }

            // Legacy binding makes RegisterJsObject expose this control's public methods to the
            // page as cs.X. CamelCaseJavascriptNames = false keeps the C# casing, so the page
            // calls cs.JsTimeToCallCSharp, cs.DoDownload and the like by their exact names.
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            CurrentWebBrowser.RegisterJsObject("cs", this, new BindingOptions
            {
                CamelCaseJavascriptNames = false
            });

            var qEditorKbHandler = new QEditorKbHandler();
            // Keyboard saves and btnSave both end up raising KbSaving, so the host handles a
            // single save path.
            qEditorKbHandler.Save += KeyboardSave;
            CurrentWebBrowser.KeyboardHandler = qEditorKbHandler;
            CurrentWebBrowser.MenuHandler = new QEditorMenuHandler();
            // The find handler is given NotFoundProc as its callback.
            CurrentWebBrowser.FindHandler  =new QEditorFindHandler(NotFoundProc);

            tbBold.Click += Tb_Click;
            tbItalic.Click += Tb_Click;
            tbUnderline.Click += Tb_Click;

            bnIndent.Click += Tb_Click;
            bnOutdent.Click += Tb_Click;
            tbInsertOrderedList.Click += Tb_Click;
            tbInsertUnorderedList.Click += Tb_Click;

            comLineHeight.SelectionChanged += ComLineHeight_SelectionChanged;

            bnFontColor.Click += BnFontColor_Click;
            bnBackColor.Click += BnBackColor_Click;


            bnInsertLine.Click += BnInsertLine_Click;
            bnInsertDate.Click += BnInsertDate_Click;
            bnInsertTime.Click += BnInsertTime_Click;

            bnInsertAttach.Click += BnInsertAttach_Click;
            bnInsertImg.Click += BnInsertImg_Click;

            popupAddTag.Opened += PopupAddTag_Opened;

            btnSave.Click += (s, ex) =>
            {
                KbSaving?.Invoke(this, EventArgs.Empty);
            };


            comAlignment.SelectionChanged += ComAlignment_SelectionChanged;
            comFontFamily.SelectionChanged += ComFontFamily_SelectionChanged;
            comFontSize.SelectionChanged += ComFontSize_SelectionChanged;
        }

        #region 查找
        /// <summary>
        /// The tip shows only if more than 100 ms have passed since the previous call, and the
        /// timestamp is refreshed on every call. Example: calls at 0, 50 and 120 ms show at most
        /// the first tip, because each gap is measured from the call just before it.
        /// Dispatcher.Invoke moves the tip onto the WPF thread.
        /// </summary>
        private void NotFoundProc()
        {
            if (DateTime.Now - lastFindTipTime > TimeSpan.FromMilliseconds(100))
            {
                Dispatcher.Invoke(() =>
                {
                    WindowEx.ShowNormalTip(this, "没有找到更多的内容");
                });
            }
            lastFindTipTime = DateTime.Now;
        }


        #endregion

        #region 更多标签
        /// <summary>
        /// The picker is rebuilt from the current TagMap each time the popup opens, so it reflects
        /// any adds or deletes made since it was last shown.
        /// </summary>
        private void PopupAddTag_Opened(object sender, EventArgs e)
        {
            AddTagPicker.ReloadTagList(TagMap);
        }
        
        /// <summary>
        /// 更新知识的标签绑定
        /// </summary>
        /// <param name="tags"></param>
        public void UpdateTags(Dictionary<long, string> tags)
        {
            TagMap = tags;

            var items = new List<TagEditUC>();
            foreach (var child in TagWrapPanel.Children)
            {
                if(child is TagEditUC)
                {
                    items.Add(child as TagEditUC);
                }
            }
            foreach (var item in items)
            {
                TagWrapPanel.Children.Remove(item);
            }

            foreach (var tag in tags)
            {
                AddTag(tag.Key, tag.Value);
            }
        }

        /// <summary>
        /// Adds only the visual chip; callers update TagMap themselves.
        /// </summary>
        void AddTag(long id, string name)
        {
            var item = new TagEditUC
            {
                Id = id,
                TagName = name,
                Margin = new Thickness(0, 0, 20, 15)
            };

            item.DelTag += Tag_DelTag;
            TagWrapPanel.Children.Add(item);
        }

        /// <summary>
        /// The loop breaks right after Remove so that enumeration does not continue over the
        /// changed Children collection.
        /// </summary>
        private void Tag_DelTag(object sender, System.EventArgs e)
        {
            var tag = sender as TagEditUC;

            TagMap.Remove(tag.Id);

            foreach (var child in TagWrapPanel.Children)
            {
                if (child is TagEditUC && sender == child)
                {
                    TagWrapPanel.Children.Remove(child as TagEditUC);
                    break;
                }
            }
        }

        

        #endregion



        #region 内容

        /// <summary>
        /// 当前内容中的标签
        /// </summary>
        public Dictionary<long, string> TagMap;

        /// <summary>
        /// 全文搜索
        /// </summary>
        /// <param name="searchText"></param>
        public void Find(string searchText)
        {
            // A null or empty text ends the search and clears the highlight. Otherwise it starts a
            // forward, case-insensitive search with identifier 0, and findNext is false.
            if (String.IsNullOrEmpty(searchText))
            {
                CurrentWebBrowser.StopFinding(true);
            }
            else
            {
                CurrentWebBrowser.Find(0,searchText, true, false, false);
            }
        }

        /// <summary>
        /// 获取摘要
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetSummary()
        {
            // Line breaks are removed, then at most 50 characters are kept. A 120-character text
            // returns its first 50 characters; a 30-character text comes back whole.
            var result = await CurrentWebBrowser.GetTextAsync();
            result = result.Replace("\r", "").Replace("\n", "");
            return result.Length < 50 ? result : result.Substring(0, 50);
        }

        /// <summary>
        /// 获取转换自然段后的内容
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetTNContent()
        {
            // Rebuilds the page source as a standalone document in which each closing div becomes
            // a paragraph break. Text between breaks is copied as-is, opening div tags included.
            // The literal "<body>" must appear; a body tag with attributes is not matched, and the
            // result is then just the header with one empty paragraph. A "</body>" must follow the
            // last "</div>" for the final Substring.
            var result = await CurrentWebBrowser.GetSourceAsync();
            var mySb = new StringBuilder(@"<!DOCTYPE html><head>
<meta http-equiv='Content-Type' content='text/html; charset=utf-8' />
<style>
p {line-height: 2.0;}
</style>
</head><body><p>");

            var index = result.IndexOf("<body>");
            if (index != -1)
            {
                index = result.IndexOf(">", index) + 1;

                var end = -1;
                // Example: for <div>a</div><div class="x">b</div>, the first pass copies "<div>a"
                // and then opens a paragraph with class "x", taken from the tag right after the
                // "</div>".
                while ((end = result.IndexOf("</div>", index)) != -1)
                {
                    //body是div 
                    //因为会自动试试 会有 br div 等的嵌套 特殊处理忽略
                    mySb.Append(result.Substring(index, end - index));

                    var cls = "";
                    var style = "";

                    //只取 </div> 后紧接的那个标签上的 class 和 style
                    var tagEnd = result.IndexOf(">", end + "</div>".Length);
                    var classStart= result.IndexOf("class=\"",end);
                    if (classStart != -1 && classStart < tagEnd)
                    {
                        // The 7 skips the opening quote sequence of class=" and also of style="
                        // below, since both are seven characters long.
                        var classEnd = result.IndexOf("\"", classStart + 7);
                        cls = result.Substring(classStart + 7, classEnd - classStart - 7);
                    }

                    var styleStart= result.IndexOf("style=\"", end);
                    if (styleStart != -1 && styleStart < tagEnd)
                    {
                        var styleEnd = result.IndexOf("\"", styleStart + 7);
                        style = result.Substring(styleStart + 7, styleEnd - styleStart - 7);
                    }

                    mySb.AppendFormat("</p><p class=\"{0}\" style=\"{1}\">",cls,style);

                    index = end + "</div>".Length;
                }


                // Whatever follows the last "</div>" up to "</body>" becomes the final paragraph.
                end = result.IndexOf("</body>", index);
                mySb.Append(result.Substring(index, end - index));
            }

            mySb.Append(@"</p></body></html>");

            return mySb.ToString();
        }

        /// <summary>
        /// 附件下载完成
        /// </summary>
        /// <param name="hash"></param>
        /// <param name="attachObject"></param>
        public void DownloadComplete(string hash, UpdateEditorAttachObject attachObject)
        {
            // The entry is stored under its hash before the page is told, so the C# map already
            // holds the object when the page reacts. ExecuteScriptAsync with arguments serializes
            // the hash and the object into the script call.
            Attachmemts.Dictionary[hash] = attachObject;
            CurrentWebBrowser.ExecuteScriptAsync("application.downloadComplete", hash, attachObject);
        }

        internal void UploadComplated(string hash, UpdateEditorAttachObject attachObject)
        {
            Attachmemts.Dictionary[hash] = attachObject;
            InsertHtml(string.Format("<img src=\"attachment://{0}\">", hash));
            CurrentWebBrowser.ExecuteScriptAsync("application.downloadComplete", hash, attachObject);
        }
        #endregion

        #region 前台回调C#
        /// <summary>
        /// Called by the page through the "cs" binding, not on the WPF thread, so every control
        /// update is marshalled with Dispatcher.Invoke. The state must contain each key read below
        /// with the cast type, or the cast throws.
        /// </summary>
        public void JsTimeToCallCSharp(Dictionary<string,object> state)
        {
            Dispatcher.Invoke(() =>
            {
                JsCallbacking = true;

                // Index 0, 1 and 2 mean left, center and right, the same mapping
                // ComAlignment_SelectionChanged uses.
                comAlignment.SelectedIndex = (int)state["alignment"];

                tbBold.IsChecked = (bool)state["bold"];
                tbItalic.IsChecked = (bool)state["italic"];
                tbUnderline.IsChecked = (bool)state["underline"];

                tbInsertUnorderedList.IsChecked = (bool)state["insertUnorderedList"];
                tbInsertOrderedList.IsChecked = (bool)state["insertOrderedList"];

                // The font size, line height and font family combos are left alone while their
                // drop-down is open, so a user who is choosing a value is not overwritten by the
                // polling.
                if (!this.comFontSize.IsDropDownOpen)
                {
                    var fontSize = state["fontSize"] as string;
                    if (string.IsNullOrEmpty(fontSize))
                    {
                        comFontSize.SelectedIndex = -1;
                    }
                    else
                    {
                        // The page's font size string N maps to index N-1, so "3" selects index 2.
                        // ComFontSize_SelectionChanged applies the reverse +1.
                        comFontSize.SelectedIndex = int.Parse(fontSize) - 1;
                    }
                }

                if (!this.comLineHeight.IsDropDownOpen)
                {
                    // Matched against each item's Tag. With no match it stays on index 0, set just
                    // before the loop.
                    var lineHeight = (string)state["lineHeight"];
                    int index = 0;
                    comLineHeight.SelectedIndex = 0;
                    foreach (var item in this.comLineHeight.Items)
                    {
                        if ((item as ComboBoxItem).Tag as string == lineHeight)
                        {
                            comLineHeight.SelectedIndex = index;
                            break;
                        }
                        index++;
                    }
                }

                if (!this.comFontFamily.IsDropDownOpen)
                {
                    var fontFamilly = (string)state["fontFamilly"];
                    int index = 0;
                    comFontFamily.SelectedIndex = -1;
                    foreach (var item in comFontFamily.Items)
                    {
                        if ((string)item == fontFamilly)
                        {
                            comFontFamily.SelectedIndex = index;
                            break;
                        }
                        index++;
                    }
                    // A font that is not in the list leaves the combo empty and keeps the raw name
                    // in its Tag.
                    if (comFontFamily.SelectedIndex == -1)
                    {
                        comFontFamily.Tag = fontFamilly;
                    }
                }


                // An empty link clears and unlocks the link text box, but only if a previous link
                // had locked it. A different non-empty link fills the box and makes it read-only.
                if (string.IsNullOrEmpty(state["link"] as string))
                {
                    if (Linker.txtLinkText.IsReadOnly)
                    {
                        Linker.txtLinkText.Text = "";
                        Linker.txtLinkText.IsReadOnly = false;
                    }
                }
                else if ((state["link"] as string) != Linker.txtLinkText.Text)
                {
                    Linker.txtLinkText.Text = state["link"] as string;
                    Linker.txtLinkText.IsReadOnly = true;
                }

                JsCallbacking = false;
            });
        }
        #endregion

        #region C# 响应
        public void DoDownload(string hash)
        {
            Downloading?.Invoke(this, hash);
        }

        /// <summary>
        /// Does nothing if the hash is unknown or has no local path. Otherwise it cuts
        /// PathEx.AttachmentRootFull.Length characters from the front of the stored path and turns
        /// / into \. An existing file is shown selected in Explorer; if not, its directory name is
        /// opened.
        /// </summary>
        public void DoOpenDir(string hash)
        {
            if (Attachmemts != null && Attachmemts.Dictionary.ContainsKey(hash))            
            {
                var path = Attachmemts.Dictionary[hash].LocalFilePath;
                if (path != null)
                {
                    path = path.Substring(PathEx.AttachmentRootFull.Length).Replace("/", "\\");
                }
                else
                {
                    return;
                }

                if (File.Exists(path))
                {
                    Process.Start(new ProcessStartInfo("Explorer.exe", $@"/select,""{path}"""));
                }
                else
                {
                    Process.Start(Path.GetDirectoryName(path));
                }
            }
        }

        public void DoDeleteAttach(string hash)
        {
        }

        private void InsertHtml(string html)
        {
            CurrentWebBrowser.ExecuteScriptAsync("application.insertHTML", html);
        }

        /// <summary>
        /// A parameter is JSON-serialized, so it reaches script as a quoted and escaped string
        /// literal. Example: ExecuteCmd("fontSize", "3") runs application.exec("fontSize","3"), and
        /// ExecuteCmd("bold") runs application.exec("bold",null). The cmd text is put in unescaped.
        /// Focus goes back to the browser afterwards so typing continues in the editor.
        /// </summary>
        private void ExecuteCmd(string cmd, string paramters = null)
        {
            if (JsCallbacking)
            {
                return;
            }
            if (paramters == null)
            {
                paramters = "null";
            }
            else
            {
                paramters = JsonConvert.SerializeObject(paramters);
            }
            CurrentWebBrowser.ExecuteScriptAsync(string.Format("application.exec(\"{0}\",{1})", cmd, paramters));
            CurrentWebBrowser.Focus();

        }

        #endregion

        #region 统一的
        /// <summary>
        /// Passed to LoadHtml as the page address, so relative references in the loaded page
        /// resolve against the Editor folder.
        /// </summary>
        public static string GetCommonUrl()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Editor/HtmlEditor.html");
        }

        /// <summary>
        /// 把笔记 body 中的内容放入 Editor 目录下页面模板的 &lt;!--note--&gt; 处
        /// </summary>
        public static string FillPage(string page, string html)
        {
            // Only the content between the end of the first "<body" tag and the last "</body>" is
            // kept. HTML without a matching pair is inserted whole. The template is read from disk
            // on each call, and every "<!--note-->" in it is replaced.
            var index = html.IndexOf("<body");
            var end = html.LastIndexOf("</body>");
            if (index != -1 && end > index)
            {
                index = html.IndexOf(">", index) + 1;
                html = html.Substring(index, end - index);
            }
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Editor", page)).Replace("<!--note-->", html);
        }
        #endregion

        #region 控件初始化

        /// <summary>
        /// 初始化cef
        /// </summary>
        private void InitCEF()
        {
            // Skipped in the designer. Cef.Initialize may run only once per process, so the
            // IsInitialized check lets many editor instances share one initialization.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if (!Cef.IsInitialized)
                Cef.Initialize(new CefSettings());
        }
        #endregion

        /// <summary>
        /// 载入知识
        /// </summary>
        /// <param name="html"></param>
        /// <param name="dictionary"></param>
        public async void SetHtml(string html, UpdateEditorAttachDictionary dictionary)
        {
            // async void, so callers get no signal when loading is done. Attachmemts shares the
            // caller's inner dictionary. The method polls every 100 ms until the browser exists,
            // because LoadHtml needs an initialized browser.
            IsChanged = false;
            Attachmemts.Dictionary = dictionary.Dictionary;

            while (!CurrentWebBrowser.IsBrowserInitialized)
            {
                await Task.Delay(100);
            }

            CurrentWebBrowser.LoadHtml(FillPage("HtmlEditor.html", html), GetCommonUrl());
        }

        private async void CurrentWebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // Runs for every frame load, but only the first one creates the timer. Elapsed fires
            // on a thread-pool thread; the null browser check and the empty catch keep a closing
            // or disposed browser from ending the process.
            if (stateTimer == null)
            {
                //定时器检查
                stateTimer = new System.Timers.Timer();
                stateTimer.Elapsed += new ElapsedEventHandler((ms, me) =>
                {
                    try
                    {
                        if (CurrentWebBrowser?.GetBrowser() == null) return;
                        CurrentWebBrowser.ExecuteScriptAsync("application.findState");
                    }
                    catch (Exception)
                    {
                    }
                });
                stateTimer.Interval = 200;
                stateTimer.Start();
            }



            // Awaits downloadList first. The attachment map is sent only when it is non-empty,
            // after a 500 ms pause, and IsChanged turns true only after these steps.
            await CurrentWebBrowser.EvaluateScriptAsync("application.downloadList");
            if (Attachmemts.Dictionary != null && Attachmemts.Dictionary.Count > 0)
            {
                await Task.Delay(500);
                CurrentWebBrowser.ExecuteScriptAsync("application.dicSet", Attachmemts);
            }
            IsChanged = true;
        }


        #region 保存
        private void KeyboardSave(object sender, EventArgs e)
        {
            KbSaving?.Invoke(this, EventArgs.Empty);
        }
        #endregion


        /// <summary>
        /// Only picks a file and raises UploadAttachment with its path; nothing is inserted here.
        /// UploadComplated is what inserts an img for a hash.
        /// </summary>
        private void BnInsertImg_Click(object sender, RoutedEventArgs e)
        {
            var win = new OpenFileDialog();
            win.Filter = "图片文件(*.bmp,*.png,*.jpg,*.gif)|*.bmp;*.png;*.jpg;*.jpeg;*.gif";
            if (win.ShowDialog() == true)
            {
                UploadAttachment?.Invoke(this, win.FileName);
            }
        }

        /// <summary>
        /// Any file type goes through the same UploadAttachment event as images.
        /// </summary>
        private void BnInsertAttach_Click(object sender, RoutedEventArgs e)
        {
            var win = new OpenFileDialog();
            win.Filter = "所有文件(*.*)|*.*";
            if (win.ShowDialog() == true)
            {
                UploadAttachment?.Invoke(this, win.FileName);
            }
        }


        #region 左上

        /// <summary>
        /// Index -1 happens when the page reports no font size and is ignored. Otherwise index 2 is
        /// sent as "3".
        /// </summary>
        private void ComFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comFontSize.SelectedIndex == -1)
            {
                return;
            }

            ExecuteCmd("fontSize", (comFontSize.SelectedIndex + 1).ToString());
        }

        private void ComFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comFontFamily.SelectedIndex == -1)
            {
                return;
            }

            ExecuteCmd("fontFamily", comFontFamily.SelectedItem as string);
        }

        /// <summary>
        /// Closes the popup, records the picked id and name in TagMap and adds the chip.
        /// </summary>
        private void AddTagPicker_SelectTagComplated(object sender, MainExecute.Services.TEventArgs<long, string> e)
        {
            popupAddTag.IsOpen = false;
            var key = e.Data;
            var value = e.Data2;
            TagMap[key] = value;
            AddTag(key, value);
        }

        /// <summary>
        /// 选择了“新建标签”菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddTagPicker_AddNewCostomTagComplated(object sender, string e)
        {
            popupAddTag.IsOpen = false;
            this.AddNewCustomTag?.Invoke(this, e);
        }

        private void TablePicker_AddTableComplated(object sender, AddTableModel e)
        {
            popupTable.IsOpen = false;
            // Example: 3 columns and 2 rows with a header give 3 th cells and 6 td cells. Each
            // cell holds a div containing a zero-width space (&#8203) so that no cell is empty.
            var mySb = new StringBuilder(@"<table class='q-fix-width'>");
            if (e.HadHeader)
            {
                mySb.Append("<thead>");
                for (int i = 0; i < e.ColCount; i++)
                {
                    mySb.Append("<th style='word-break:break-all'><div>&#8203</div></th>");
                }
                mySb.Append("</thead>");
            }
            mySb.Append(@"<tbody>");
            for (int i = 0; i < e.RowCount; i++)
            {
                mySb.Append("<tr>");
                for (int j = 0; j < e.ColCount; j++)
                {
                    mySb.Append("<td style='word-break:break-all'><div>&#8203</div></td>");
                }
                mySb.Append("</tr>");
            }
            mySb.Append(@"</tbody></table>");

            InsertHtml(mySb.ToString());
        }

        private void LinkPicker_AddComplated(object sender, AddLinkModel e)
        {
            // With link text, a new anchor is inserted with both URL and text HTML-encoded.
            // Without text, createLink is sent through ExecuteCmd. The popup closes in both cases.
            if (e.LinkText != null)
            {
                InsertHtml(string.Format("<a href='{0}'>{1}</a>", System.Net.WebUtility.HtmlEncode(e.LinkUrl), System.Net.WebUtility.HtmlEncode(e.LinkText)));
            }
            else
            {
                ExecuteCmd("createLink", e.LinkUrl);
            }
            popupLink.IsOpen = false;
        }

        #endregion

        #region 右上

        /// <summary>
        /// 改变对齐方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComAlignment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indexes other than 0, 1 and 2, including -1, send an empty alignment string.
            string alignment = "";
            switch (comAlignment.SelectedIndex)
            {
                case 0:
                    alignment = "left";
                    break;
                case 1:
                    alignment = "center";
                    break;
                case 2:
                    alignment = "right";
                    break;
            }

            CurrentWebBrowser.ExecuteScriptAsync(string.Format("application.jsSetAlignCallByC('{0}')", alignment));
        }

        private void BnInsertTime_Click(object sender, RoutedEventArgs e)
        {
            // 24-hour time; the date button below uses yyyy-MM-dd. Both are inserted as plain text
            // through InsertHtml.
            InsertHtml(DateTime.Now.ToString("HH:mm:ss"));
        }

        private void BnInsertDate_Click(object sender, RoutedEventArgs e)
        {
            InsertHtml(DateTime.Now.ToString("yyyy-MM-dd"));
        }

        private void BnInsertLine_Click(object sender, RoutedEventArgs e)
        {
            InsertHtml("<hr>");
        }

        #endregion

        /// <summary>
        /// The command name is the control's Name with its two-letter prefix dropped, then
        /// lower-cased: tbBold gives "bold", bnOutdent gives "outdent", tbInsertOrderedList gives
        /// "insertorderedlist".
        /// </summary>
        private void Tb_Click(object sender, RoutedEventArgs e)
        {
            this.ExecuteCmd((sender as ButtonBase).Name.Substring(2).ToLower());
        }

        /// <summary>
        /// The button's Foreground holds the chosen colour. Raising Click makes BnFontColor_Click
        /// read it back and send foreColor, so choosing a colour applies it right away.
        /// </summary>
        private void FontColorColorPicker_SelectColorComplated(object sender, string e)
        {
            bnFontColor.Foreground = new SolidColorBrush(ColorModelEx.CreateColor(e)) ;
            popupFontColor.IsOpen = false;
            bnFontColor.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }


        /// <summary>
        /// Returns right after Remove, so Children is not enumerated further once it has changed.
        /// </summary>
        internal void RemoveTag(long tagId)
        {
            TagMap.Remove(tagId);
            foreach (UIElement child in TagWrapPanel.Children)
            {
                if (child is TagEditUC && ((child as TagEditUC).Id == tagId))
                {
                    TagWrapPanel.Children.Remove(child);
                    return;
                }
            }
        }

        private void BackColorColorPicker_SelectColorComplated(object sender, string e)
        {
            bnBackColor.Foreground = new SolidColorBrush(ColorModelEx.CreateColor(e));
            popupBackColor.IsOpen = false;
            bnBackColor.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void BnBackColor_Click(object sender, RoutedEventArgs e)
        {
            // The colour sent is the button's current Foreground as hex, so clicking the button
            // again reapplies the last colour chosen.
            ExecuteCmd("hiliteColor", ((sender as Button).Foreground as SolidColorBrush).Color.ToHexColor());
        }

        private void BnFontColor_Click(object sender, RoutedEventArgs e)
        {
            ExecuteCmd("foreColor", ((sender as Button).Foreground as SolidColorBrush).Color.ToHexColor());
        }

        private void BackColorColorWnd_Created(object sender, EventArgs e)
        {
            var win = new ColorWnd();
            win.Owner = Window.GetWindow(this);
            // ShowDialog returns bool?; a null result is also taken as accepted.
            if (win.ShowDialog() ?? true)
            {
                bnBackColor.Foreground = new SolidColorBrush(win.Selected);
                bnBackColor.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void FontColorColorWnd_Created(object sender, EventArgs e)
        {
            var win = new ColorWnd();
            win.Owner = Window.GetWindow(this);
            if (win.ShowDialog() ?? true)
            {
                bnFontColor.Foreground = new SolidColorBrush(win.Selected);
                bnFontColor.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Sends the selected item's Content, while JsTimeToCallCSharp matches page values against
        /// each item's Tag.
        /// </summary>
        private void ComLineHeight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (JsCallbacking)
            {
                return;
            }

            if (comLineHeight.SelectedIndex == -1)
            {
                return;
            }

            CurrentWebBrowser.ExecuteScriptAsync(string.Format("application.jsSetLineHeightCallByC('{0}')", ((comLineHeight.SelectedItem as ComboBoxItem).Content as string)));
        }
    }
}
