/*
 * Shows the export/print dialog and hands back the user's choices as one ';'-joined string through
 * a ref parameter. FormSelExport builds one of two layouts from its tag, putting each row as a
 * label and control in a two-column table. In the export layout, the device list comes from the
 * static Draw.PlotDeviceNames and the style list from PlotSettingsValidator. The paper list is
 * refilled for each device text. When OK is clicked, the controls are read into Result, and the
 * caller copies that into tag1.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZwSoft.ZwCAD.DatabaseServices;

namespace dradalix
{
    class WUtil
    {
        /// <summary>
        /// 내보내기 대화상자. OK이면 tag1에 ';'로 이은 값: 작업(D_P_R);장치;용지(이름^표준이름);스타일;폴더;파일명;시작번호;
        /// 파일명방식;맞춤;도면명레이어;도면번호레이어;여백. tag가 "FONT"이면: font 또는 style;이름.
        /// </summary>
        public static DialogResult Call_FormSelExport_Print(string tag, string tag2, ref string tag1)
        {
            using (FormSelExport form = new FormSelExport(tag))
            {
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // Result was filled by the OK button's Click handler before ShowDialog
                    // returned. The form is disposed only after this read.
                    tag1 = form.Result;
                }
                return result;
            }
        }

        /// <summary>
        /// 도면 합치기 대화상자: 같은 항목이며, 폴더(4번째)는 합칠 도면들이 있는 폴더입니다.
        /// </summary>
        public static DialogResult Call_FormSelExport_union(string tag, string tag2, ref string tag1)
        {
            // Uses the same form and tag, so the returned string has the same parts in the same
            // order.
            return Call_FormSelExport_Print(tag, tag2, ref tag1);
        }
    }

    public class FormSelExport : Form
    {
        /// <summary>
        /// Stays empty unless OK is clicked.
        /// </summary>
        public string Result = "";
        private string tag;
        private TableLayoutPanel panel = new TableLayoutPanel();
        /// <summary>
        /// Maps each paper name shown in cboPaper to the device's canonical media name. FillPaper
        /// rebuilds it for each device.
        /// </summary>
        private Dictionary<string, string> canonical = new Dictionary<string, string>();

        /// <summary>
        /// Only the FONT controls or only the export controls are created, and the other set stays
        /// null. Fields therefore branches on the same tag test.
        /// </summary>
        private CheckBox chkDwg, chkPdf, chkPrint, chkFit;
        private ComboBox cboDevice, cboPaper, cboStyle, cboNaming, cboFont;
        private TextBox txtFolder, txtPrefix, txtCounter, txtNameLayer, txtNumberLayer, txtMargin, txtFontName;

        public FormSelExport(string tag)
        {
            this.tag = tag;
            Text = "dradalix " + tag;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel.ColumnCount = 2;
            panel.AutoSize = true;
            panel.Dock = DockStyle.Fill;
            Controls.Add(panel);

            // The tag test is case-sensitive, so "font" gets the export layout.
            if (tag.Equals("FONT"))
            {
                cboFont = Combo("cboFont", "작업", ComboBoxStyle.DropDownList, "font", "style");
                cboFont.SelectedIndex = 0;
                txtFontName = Field("txtFontName", "글꼴/스타일 이름", "");
            }
            else
            {
                // The tag "DWG", "PDF" or "PRINT" ticks the matching box. Any other tag leaves all
                // three unticked.
                chkDwg = Check("chkDwg", "DWG 분리", tag.Equals("DWG"));
                chkPdf = Check("chkPdf", "PDF", tag.Equals("PDF"));
                chkPrint = Check("chkPrint", "프린트", tag.Equals("PRINT"));
                cboDevice = Combo("cboDevice", "플롯 장치", ComboBoxStyle.DropDown, Draw.PlotDeviceNames.ToArray());
                cboPaper = Combo("cboPaper", "용지", ComboBoxStyle.DropDown);
                List<string> styles = new List<string>();
                foreach (string s in PlotSettingsValidator.Current.GetPlotStyleSheetList())
                {
                    styles.Add(s);
                }
                cboStyle = Combo("cboStyle", "플롯 스타일", ComboBoxStyle.DropDown, styles.ToArray());
                txtFolder = Field("txtFolder", "폴더", "");
                txtPrefix = Field("txtPrefix", "파일명 앞글자", "");
                txtCounter = Field("txtCounter", "시작번호", "1");
                // Fields sends SelectedIndex rather than the text, so this item order fixes the
                // meaning: 0, 1 or 2.
                cboNaming = Combo("cboNaming", "파일명 방식", ComboBoxStyle.DropDownList, "0 레이어의 텍스트", "1 번호", "2 선택 영역의 텍스트");
                cboNaming.SelectedIndex = 1;
                chkFit = Check("chkFit", "용지에 맞춤", false);
                txtNameLayer = Field("txtNameLayer", "도면명 레이어", "");
                txtNumberLayer = Field("txtNumberLayer", "도면번호 레이어", "");
                txtMargin = Field("txtMargin", "여백(%)", "0");
                // Attached before SelectedIndex is set, so selecting the first device raises
                // TextChanged and fills its papers. Typing a name also refills the list on each
                // keystroke.
                cboDevice.TextChanged += (s, e) => FillPaper();
                if (cboDevice.Items.Count > 0)
                {
                    cboDevice.SelectedIndex = 0;
                }
                if (cboStyle.Items.Count > 0)
                {
                    cboStyle.SelectedIndex = 0;
                }
            }

            Button ok = new Button { Text = "확인", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "취소", DialogResult = DialogResult.Cancel };
            // Reads the controls when OK is clicked, before the form closes.
            ok.Click += (s, e) => Result = Fields();
            // With two columns, OK takes the left cell of the last row and Cancel the right one.
            panel.Controls.Add(ok);
            panel.Controls.Add(cancel);
            // Enter acts as OK and Escape as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// For example, with only DWG ticked, device "X", paper "A3" with canonical name "ISO_A3",
        /// and the other fields at their defaults, the result is
        /// "1_0_0;X;A3^ISO_A3;style;;;1;1;0;;;0". The FONT layout gives e.g. "font;name".
        /// </summary>
        private string Fields()
        {
            if (tag.Equals("FONT"))
            {
                return cboFont.Text + ";" + txtFontName.Text;
            }
            string paper = cboPaper.Text;
            string media;
            // A typed paper that is not in the list is sent as itself on both sides of '^'.
            if (!canonical.TryGetValue(paper, out media))
            {
                media = paper;
            }
            return string.Join(";", (chkDwg.Checked ? "1" : "0") + "_" + (chkPdf.Checked ? "1" : "0") + "_" + (chkPrint.Checked ? "1" : "0"),
                cboDevice.Text, paper + "^" + media, cboStyle.Text, txtFolder.Text, txtPrefix.Text, txtCounter.Text,
                cboNaming.SelectedIndex.ToString(), chkFit.Checked ? "1" : "0", txtNameLayer.Text, txtNumberLayer.Text, txtMargin.Text);
        }

        /// <summary>
        /// 선택한 장치의 용지 목록; A3가 있으면 A3를 고릅니다.
        /// </summary>
        private void FillPaper()
        {
            // Both are cleared so that no paper of the previous device remains.
            cboPaper.Items.Clear();
            canonical.Clear();
            try
            {
                PlotSettingsValidator psv = PlotSettingsValidator.Current;
                // A temporary PlotSettings that is only used to ask which media the device offers.
                // No media is set, so it is null.
                using (PlotSettings ps = new PlotSettings(true))
                {
                    psv.SetPlotConfigurationName(ps, cboDevice.Text, null);
                    foreach (string name in psv.GetCanonicalMediaNameList(ps))
                    {
                        string locale = psv.GetLocaleMediaName(ps, name);
                        // If two canonical names share a shown name, the combo lists both, but the
                        // map keeps the later one.
                        canonical[locale] = name;
                        cboPaper.Items.Add(locale);
                        // Each name containing "A3" becomes the text, so the last such name in the
                        // list wins.
                        if (locale.Contains("A3"))
                        {
                            cboPaper.Text = locale;
                        }
                    }
                }
            }
            catch (ZwSoft.ZwCAD.Runtime.Exception)
            {
                // 모르는 장치: 용지 목록은 비어 있습니다.
            }
        }

        /// <summary>
        /// Each call fills one label cell and one control cell, which makes one row. The order of
        /// calls is the order of rows.
        /// </summary>
        private void Row(string label, Control control)
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            control.Width = 260;
            panel.Controls.Add(control);
        }

        private CheckBox Check(string name, string label, bool check)
        {
            CheckBox c = new CheckBox { Name = name, Checked = check };
            Row(label, c);
            return c;
        }

        /// <summary>
        /// With no items, the list starts empty.
        /// </summary>
        private ComboBox Combo(string name, string label, ComboBoxStyle style, params string[] items)
        {
            ComboBox c = new ComboBox { Name = name, DropDownStyle = style };
            c.Items.AddRange(items);
            Row(label, c);
            return c;
        }

        private TextBox Field(string name, string label, string text)
        {
            TextBox t = new TextBox { Name = name, Text = text };
            Row(label, t);
            return t;
        }
    }
}
