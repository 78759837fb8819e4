/*
 * Builds command-line -PLOT answer strings for the active ZwCAD document and queues them with
 * SendStringToExecute. When selectplot is "API", the plot methods queue nothing and instead append
 * a ';'-separated record to pdfPreview. The plot methods share a pattern: save CMDECHO, set
 * LTSCALE, silence echo, send the -PLOT answers, and restore CMDECHO. They differ in whether this
 * is one string or several. Model space and named layouts answer different prompt sequences, so
 * most methods branch on layout_name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Windows;
using System.Threading.Tasks;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.Colors;

namespace dradalix
{
    class Lisp
    {
        private const string sfxSep = " ";
        private const string extSep = ".";
        /// <summary>
        /// pthSep and lspSep turn Windows backslashes into forward slashes in output paths, since a
        /// backslash inside a LISP string literal starts an escape sequence.
        /// </summary>
        private const string pthSep = @"\";
        private const string lspSep = "/";
        private const string dwgExt = ".dwg";

        //HEADER VARIABLES USED TO CUSTOMISE OUTPUT - START
        public string selectplot = "API";

        /// <summary>
        /// Each single-letter setting below is sent as the answer to one -PLOT prompt. Its position
        /// in the concatenated strings, not its name, decides which prompt it answers, so
        /// reordering those concatenations changes the meaning of every later answer.
        /// </summary>
        private string Detailed_plot = "Y";
        /// <summary>
        /// Compared case-insensitively with "model" to choose the model-space answer sequence; any
        /// other value is sent as a layout name and gets the longer layout sequence.
        /// </summary>
        public string layout_name = "model"; //type of layout
        public string device_name = "ALNONO DPDF.pc3"; //pc3 custom settings to embed PDF settings on output
        public string paper_size = "ALNONO A3"; //paper size settings
        private string paper_units = "M"; //measurement units for plot output
        /// <summary>
        /// Only the eight-argument OpenPDF_do2 reads this field; the other plot methods take
        /// orientation_ as a parameter.
        /// </summary>
        private string orientation = "L"; //portrait of landscape option. P or L
        private string upside_down = "N"; //option to select whether you want the output plot orientation upside down - Y or N
        private string plot_area = "W"; //plot area option
        private string plot_offset = "C"; //plot centre option
        private string plot_styles = "Y"; //enabling plot style override
        private string Scale_lineweights = "Y"; // scaling of lineweights (scaled lineweights for pdf output appear weird so recommend setting all to 'bylayer' in style manager)
        /// <summary>
        /// OpenPrint_do's layout branch assigns this field, so its value can change during the
        /// object's life.
        /// </summary>
        private string Hide_paperspace = "N"; //hiding paper space objects
        private string Save_changes = "Y"; //option to storing changes to page setup I guess
        private string Proceed_with_plot = "Y"; //don't change this. Lets the program know you want it to proceed with plotting.
        public string filename = "";

        public List<string> pdfFiles = new List<string>();
        /// <summary>
        /// In API mode each plot call appends "point1;point2;scale;file;orientation;angle;".
        /// Because of the trailing ';', splitting a record on ';' gives seven elements, the last
        /// one empty.
        /// </summary>
        public List<string> pdfPreview = new List<string>();
        /// <summary>
        /// Sets a ZwCAD system variable to a short value; returns false and shows the error in a
        /// message box if the host rejects the name or value.
        /// </summary>
        public bool SetVariable_CAD(string nm, short cnt)
        {
            bool bRes = false;

            try
            {
                ZwSoft.ZwCAD.ApplicationServices.Application.SetSystemVariable(nm, cnt);
                bRes = true;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }
            return bRes;
        }
        public int okcnt = 0;
        public int maxcnt = 0;

        /// <summary>
        /// Matches the EventHandler signature; each invocation adds one to okcnt.
        /// </summary>
        void doc_LispEnded(object sender, System.EventArgs e)
        {

            okcnt++;
        }


        /// <summary>
        /// In plot mode it returns true once the strings are queued, not when the plot finishes,
        /// because SendStringToExecute only queues text for the command line. In API mode nothing
        /// is sent, and it returns false after recording the parameters in pdfPreview. The body has
        /// no await, so the returned task is already complete.
        /// </summary>
        public async Task<bool> OpenPDF_do(string strFileNameNew,
            string plot_area_point1_,
            string plot_area_point2_,
            string lt_scale_,
            string plot_scale_,
            string device_name_,
            string paper_size_,
            string plot_style_name_,
            string orientation_,
            string ang = "0")
        {
            bool bRes = false;

            if (selectplot.Equals("API"))
            {
                pdfPreview.Add(plot_area_point1_ + ";" + plot_area_point2_ + ";" + plot_scale_
                    + ";" + strFileNameNew + ";" + orientation_ + ";" + ang + ";");
            }
            else
            {
                try
                {
                    //create access variable to active drawing


                    Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

                    // Read before echo is switched off so the last queued string can put back the
                    // user's setting.
                    Object cmdecho = ZwSoft.ZwCAD.ApplicationServices.Application.GetSystemVariable("CMDECHO");

                    string strFileNameNew_name = strFileNameNew.Replace(pthSep, lspSep);

                    string str2 = "";

                    // Model space and layouts are asked a different number of -PLOT prompts, so
                    // each branch builds its own answer list.
                    if (layout_name.ToLower().Equals("model"))
                    {
                        str2 = "(setvar \"LTSCALE\" " + lt_scale_ + ")(setvar \"CMDECHO\" 0)";
                        // The setup string is sent with activate true and queued ahead of the plot
                        // string, so LTSCALE and CMDECHO are set before -PLOT reads its answers.
                        doc.SendStringToExecute(str2, true, false, false);
                        // A bare (princ) evaluates silently, keeping the command line free of the
                        // setvar return value.
                        str2 = "(princ) ";
                        doc.SendStringToExecute(str2, true, false, false);
                        // With the field defaults, a model-space call answers in order: Y, model,
                        // device, paper size, M, orientation, N, W, first corner, second corner,
                        // scale, C, Y, style table, Y, N, output path, Y, Y.
                        str2 = "(command \"-PLOT\" " +
                             "\"" + Detailed_plot + "\" " +
                             "\"" + layout_name + "\" " +
                             "\"" + device_name_ + "\" " +
                             "\"" + paper_size_ + "\" " +
                             "\"" + paper_units + "\" " +
                             "\"" + orientation_ + "\" " +
                             "\"" + upside_down + "\" " +
                             "\"" + plot_area + "\" " +
                             "\"" + plot_area_point1_ + "\" " +
                             "\"" + plot_area_point2_ + "\" " +
                             "\"" + plot_scale_ + "\" " +
                             "\"" + plot_offset + "\" " +
                             "\"" + plot_styles + "\" " +
                             "\"" + plot_style_name_ + "\" " +
                             "\"" + Scale_lineweights + "\" " +
                             "\"" + Hide_paperspace + "\" " +
                             "\"" + strFileNameNew_name + "\" " +
                             "\"" + Save_changes + "\" " +
                             "\"" + Proceed_with_plot + "\")"; //sends plot command to pdf with customisations list above
                    }
                    else
                    {
                        // This local Hide_paperspace shadows the field, so layouts always answer N
                        // there. plotlog and Detailed_plot2 are two extra answers placed between
                        // the paperspace answer and the output path.
                        string Hide_paperspace = "N";
                        string plotlog = "Y";
                        string Detailed_plot2 = "N";

                        str2 = "(setvar \"LTSCALE\" " + lt_scale_ + ")(setvar \"CMDECHO\" 0)";
                        doc.SendStringToExecute(str2, true, false, false);
                        str2 = "(princ) ";
                        doc.SendStringToExecute(str2, true, false, false);

                        str2 = "(command \"-PLOT\" " +
                             "\"" + Detailed_plot + "\" " +
                             "\"" + layout_name + "\" " +
                             "\"" + device_name_ + "\" " +
                             "\"" + paper_size_ + "\" " +
                             "\"" + paper_units + "\" " +
                             "\"" + orientation_ + "\" " +
                             "\"" + upside_down + "\" " +
                             "\"" + plot_area + "\" " +
                             "\"" + plot_area_point1_ + "\" " +
                             "\"" + plot_area_point2_ + "\" " +
                             "\"" + plot_scale_ + "\" " +
                             "\"" + plot_offset + "\" " +
                             "\"" + plot_styles + "\" " +
                             "\"" + plot_style_name_ + "\" " +
                             "\"" + Scale_lineweights + "\" " +
                             "\"" + Hide_paperspace + "\" " +
                             "\"" + plotlog + "\" " +
                             "\"" + Detailed_plot2 + "\" " +
                             "\"" + strFileNameNew_name + "\" " +
                             "\"" + Save_changes + "\" " +
                             "\"" + Proceed_with_plot + "\")"; //sends plot command to pdf with customisations list above
                    }
                    // The plot string is the only one sent with activate false.
                    doc.SendStringToExecute(str2, false, false, false);


                    // bRes becomes true after this call without any check of whether the plot
                    // succeeded.
                    Util.DelaySystem(100);
                    bRes = true;
                    // The saved value is written back as a LISP integer; a saved 1 gives (setvar
                    // "CMDECHO" 1)(princ).
                    str2 = "(setvar \"CMDECHO\" " + cmdecho.ToString() + ")(princ) ";
                    doc.SendStringToExecute(str2, true, false, false);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString());
                }
            }

            return bRes;
        }


        /// <summary>
        /// Takes the same inputs and makes the same API-mode record as OpenPDF_do. It sends setup,
        /// plot and CMDECHO restore as one string in a single call, and it always uses the
        /// model-space answer sequence whatever layout_name holds.
        /// </summary>
        public async Task<bool> OpenPDF_do2(string strFileNameNew,
    string plot_area_point1_,
    string plot_area_point2_,
    string lt_scale_,
    string plot_scale_,
    string device_name_,
    string paper_size_,
    string plot_style_name_,
    string orientation_,
    string ang = "0")
        {
            bool bRes = false;

            if (selectplot.Equals("API"))
            {
                pdfPreview.Add(plot_area_point1_ + ";" + plot_area_point2_ + ";" + plot_scale_
                    + ";" + strFileNameNew + ";" + orientation_ + ";" + ang + ";");
            }
            else
            {
                try
                {
                    //create access variable to active drawing

                    Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

                    Object cmdecho = ZwSoft.ZwCAD.ApplicationServices.Application.GetSystemVariable("CMDECHO");

                    string strFileNameNew_name = strFileNameNew.Replace(pthSep, lspSep);

                    string str2 = "";

                    // The whole sequence is concatenated so the restore of CMDECHO is evaluated
                    // right after the -PLOT call within the same queued text.
                    str2 = "(setvar \"LTSCALE\" " + lt_scale_ + ")(setvar \"CMDECHO\" 0)" +
                        "(command \"-PLOT\" " +
                             "\"" + Detailed_plot + "\" " +
                             "\"" + layout_name + "\" " +
                             "\"" + device_name_ + "\" " +
                             "\"" + paper_size_ + "\" " +
                             "\"" + paper_units + "\" " +
                             "\"" + orientation_ + "\" " +
                             "\"" + upside_down + "\" " +
                             "\"" + plot_area + "\" " +
                             "\"" + plot_area_point1_ + "\" " +
                             "\"" + plot_area_point2_ + "\" " +
                             "\"" + plot_scale_ + "\" " +
                             "\"" + plot_offset + "\" " +
                             "\"" + plot_styles + "\" " +
                             "\"" + plot_style_name_ + "\" " +
                             "\"" + Scale_lineweights + "\" " +
                             "\"" + Hide_paperspace + "\" " +
                             "\"" + strFileNameNew_name + "\" " +
                             "\"" + Save_changes + "\" " +
                             "\"" + Proceed_with_plot + "\")" +
                             "(setvar \"CMDECHO\" " + cmdecho.ToString() + ")(princ) "; //sends plot command to pdf with customisations list above

                    doc.SendStringToExecute(str2, false, false, false);

                    // Reached as soon as the string is queued; success here means the text was
                    // handed to the document, not that a PDF was written.
                    Util.DelaySystem(100);
                    bRes = true;
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString());
                }
            }

            return bRes;
        }

        public void OpenPDF_do_Last3( )
        {
        }

        public void OpenPDF_set_undo( )
        {
        }


        /// <summary>
        /// Overload without orientation_ or ang. It reads the orientation field instead and has no
        /// API-mode branch, so it always sends to the active document. It switches CMDECHO off
        /// before setting LTSCALE and, like the ten-argument version, ignores layout_name when
        /// choosing answers.
        /// </summary>
        public bool OpenPDF_do2(string strFileNameNew,
            string plot_area_point1_,
            string plot_area_point2_,
            string lt_scale_,
            string plot_scale_,
            string device_name_,
            string paper_size_,
            string plot_style_name_)
        {
            bool bRes = false;
            try
            {
                //create access variable to active drawing

                Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

                Object cmdecho = ZwSoft.ZwCAD.ApplicationServices.Application.GetSystemVariable("CMDECHO");

                string strFileNameNew_name = strFileNameNew.Replace(pthSep, lspSep);

                // Example with LTSCALE 10: the text starts (setvar "CMDECHO" 0) (setvar "LTSCALE"
                // 10) (command "-PLOT" "Y" ... and ends with the saved CMDECHO value restored.
                string str2 = "(setvar \"CMDECHO\" 0) (setvar \"LTSCALE\" " + lt_scale_ + ") " +
                              "(command \"-PLOT\" " +
                                "\"" + Detailed_plot + "\" " +
                                "\"" + layout_name + "\" " +
                                "\"" + device_name_ + "\" " +
                                "\"" + paper_size_ + "\" " +
                                "\"" + paper_units + "\" " +
                                "\"" + orientation + "\" " +
                                "\"" + upside_down + "\" " +
                                "\"" + plot_area + "\" " +
                                "\"" + plot_area_point1_ + "\" " +
                                "\"" + plot_area_point2_ + "\" " +
                                "\"" + plot_scale_ + "\" " +
                                "\"" + plot_offset + "\" " +
                                "\"" + plot_styles + "\" " +
                                "\"" + plot_style_name_ + "\" " +
                                "\"" + Scale_lineweights + "\" " +
                                "\"" + Hide_paperspace + "\" " +
                                "\"" + strFileNameNew_name + "\" " +
                                "\"" + Save_changes + "\" " +
                                "\"" + Proceed_with_plot + "\") " +
                                "(setvar \"CMDECHO\" " + cmdecho.ToString() + ")(princ) "; //sends plot command to pdf with customisations list above


                doc.SendStringToExecute(str2, false, false, false);

                Util.DelaySystem(100);

                bRes = true;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }

            return bRes;
        }

        /// <summary>
        /// Plots to the configured device rather than to a file: the file prompt is answered with
        /// plot_to_file, which is N. strFileNameNew appears only in the API-mode record.
        /// </summary>
        public bool OpenPrint_do(string strFileNameNew,
           string plot_area_point1_,
           string plot_area_point2_,
           string lt_scale_,
           string plot_scale_,
           string device_name_,
           string paper_size_,
           string plot_style_name_,
           string orientation_,
           string ang = "0")
        {
            bool bRes = false;

            if (selectplot.Equals("API"))
            {
                pdfPreview.Add(plot_area_point1_ + ";" + plot_area_point2_ + ";" + plot_scale_
                    + ";" + strFileNameNew + ";" + orientation_ + ";" + ang + ";");
            }
            else
            {

                try
                {
                    //create access variable to active drawing
                    Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

                    Object cmdecho = ZwSoft.ZwCAD.ApplicationServices.Application.GetSystemVariable("CMDECHO");

                    string strFileNameNew_name = strFileNameNew.Replace(pthSep, lspSep);

                    string plot_to_file = "N";
                    string str = "";

                    // Queued before the branch; the layout branch queues the same setup a second
                    // time.
                    str = "(setvar \"LTSCALE\" " + lt_scale_ + ")(setvar \"CMDECHO\" 0)";
                    doc.SendStringToExecute(str, true, false, false);

                    if (layout_name.ToLower().Equals("model"))
                    {
                        // The model-space print answers match OpenPDF_do's list, except that the
                        // output-path slot holds the plot-to-file answer N.
                        str = " (command \"-PLOT\" " +
                                "\"" + Detailed_plot + "\" " +
                                "\"" + layout_name + "\" " +
                                "\"" + device_name_ + "\" " +
                                "\"" + paper_size_ + "\" " +
                                "\"" + paper_units + "\" " +
                                "\"" + orientation_ + "\" " +
                                "\"" + upside_down + "\" " +
                                "\"" + plot_area + "\" " +
                                "\"" + plot_area_point1_ + "\" " +
                                "\"" + plot_area_point2_ + "\" " +
                                "\"" + plot_scale_ + "\" " +
                                "\"" + plot_offset + "\" " +
                                "\"" + plot_styles + "\" " +
                                "\"" + plot_style_name_ + "\" " +
                                "\"" + Scale_lineweights + "\" " +
                                "\"" + Hide_paperspace + "\" " +
                                "\"" + plot_to_file + "\" " +
                                "\"" + Save_changes + "\" " +
                                "\"" + Proceed_with_plot + "\") "; //sends plot command with customisations list above
                        doc.SendStringToExecute(str, false, false, false);
                    }
                    else
                    {
                        // ax then ay are sent between the lineweight answer and the paperspace
                        // answer, shifting every later answer by two prompts compared with model
                        // space.
                        string ax = "N";
                        string ay = "Y";

                        // Assigns the field, not a local, so after any layout print the field
                        // stays N for later calls on this instance.
                        Hide_paperspace = "N";

                        str = "(setvar \"LTSCALE\" " + lt_scale_ + ")(setvar \"CMDECHO\" 0)";
                        doc.SendStringToExecute(str, true, false, false);

                        str = "(command \"-PLOT\" " +
                                "\"" + Detailed_plot + "\" " +
                                "\"" + layout_name + "\" " +
                                "\"" + device_name_ + "\" " +
                                "\"" + paper_size_ + "\" " +
                                "\"" + paper_units + "\" " +
                                "\"" + orientation_ + "\" " +
                                "\"" + upside_down + "\" " +
                                "\"" + plot_area + "\" " +
                                "\"" + plot_area_point1_ + "\" " +
                                "\"" + plot_area_point2_ + "\" " +
                                "\"" + plot_scale_ + "\" " +
                                "\"" + plot_offset + "\" " +
                                "\"" + plot_styles + "\" " +
                                "\"" + plot_style_name_ + "\" " +
                                "\"" + Scale_lineweights + "\" " +
                                "\"" + ax + "\" " +
                                "\"" + ay + "\" " +
                        "\"" + Hide_paperspace + "\" " +
                                "\"" + plot_to_file + "\" " +
                                "\"" + Save_changes + "\" " +
                                "\"" + Proceed_with_plot + "\")"; //sends plot command with customisations list above

                        doc.SendStringToExecute(str, false, false, false);

                    }

                    // Reached right after queuing; bRes reports that the strings were queued, not
                    // that the printer received anything.
                    Util.DelaySystem(100);
                    bRes = true;

                    // Restores the CMDECHO value read at the start of this call.
                    str = "(setvar \"CMDECHO\" " + cmdecho.ToString() + ")(princ) ";
                    doc.SendStringToExecute(str, true, false, false);
                }

                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString());
                }
            }
            return bRes;
        }

        /// <summary>
        /// Print variant that queues no LTSCALE or CMDECHO setup. In model space it appends a
        /// CMDECHO restore to the plot string. In layouts it adds plotlog N and Detailed_plot2 Y
        /// before the paperspace answer and restores nothing.
        /// </summary>
        public bool OpenPrint_do3(string strFileNameNew,
       string plot_area_point1_,
       string plot_area_point2_,
       string lt_scale_,
       string plot_scale_,
       string device_name_,
       string paper_size_,
       string plot_style_name_,
       string orientation_,
       string ang = "0")
        {
            bool bRes = false;

            if (selectplot.Equals("API"))
            {
                pdfPreview.Add(plot_area_point1_ + ";" + plot_area_point2_ + ";" + plot_scale_
                    + ";" + strFileNameNew + ";" + orientation_ + ";" + ang + ";");
            }
            else
            {
                try
                {
                    Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

                    Object cmdecho = ZwSoft.ZwCAD.ApplicationServices.Application.GetSystemVariable("CMDECHO");

                    string strFileNameNew_name = strFileNameNew.Replace(pthSep, lspSep);

                    string plot_to_file = "N";
                    string str = "";

                    string plotlog = "N";

                    string Detailed_plot2 = "Y";

                    // The layout test uses the same lowercase comparison as the other plot
                    // methods, so "Model" or "MODEL" also takes the model-space branch.
                    if (layout_name.ToLower().Equals("model"))
                    {
                        str = " (command \"-PLOT\" " +
                                "\"" + Detailed_plot + "\" " +
                                "\"" + layout_name + "\" " +
                                "\"" + device_name_ + "\" " +
                                "\"" + paper_size_ + "\" " +
                                "\"" + paper_units + "\" " +
                                "\"" + orientation_ + "\" " +
                                "\"" + upside_down + "\" " +
                                "\"" + plot_area + "\" " +
                                "\"" + plot_area_point1_ + "\" " +
                                "\"" + plot_area_point2_ + "\" " +
                                "\"" + plot_scale_ + "\" " +
                                "\"" + plot_offset + "\" " +
                                "\"" + plot_styles + "\" " +
                                "\"" + plot_style_name_ + "\" " +
                                "\"" + Scale_lineweights + "\" " +
                                "\"" + Hide_paperspace + "\" " +
                                "\"" + plot_to_file + "\" " +
                                "\"" + Save_changes + "\" " +
                                "\"" + Proceed_with_plot + "\") " + //sends plot command with customisations list above
                               "(setvar \"CMDECHO\" " + cmdecho.ToString() + ")(princ) ";
                    }
                    else
                    {
                        str = " (command \"-PLOT\" " +
                                "\"" + Detailed_plot + "\" " +
                                "\"" + layout_name + "\" " +
                                "\"" + device_name_ + "\" " +
                                "\"" + paper_size_ + "\" " +
                                "\"" + paper_units + "\" " +
                                "\"" + orientation_ + "\" " +
                                "\"" + upside_down + "\" " +
                                "\"" + plot_area + "\" " +
                                "\"" + plot_area_point1_ + "\" " +
                                "\"" + plot_area_point2_ + "\" " +
                                "\"" + plot_scale_ + "\" " +
                                "\"" + plot_offset + "\" " +
                                "\"" + plot_styles + "\" " +
                                "\"" + plot_style_name_ + "\" " +
                                "\"" + Scale_lineweights + "\" " +
                                "\"" + plotlog + "\" " +
                                "\"" + Detailed_plot2 + "\" " +
                                "\"" + Hide_paperspace + "\" " +
                                "\"" + plot_to_file + "\" " +
                                "\"" + Save_changes + "\" " +
                                "\"" + Proceed_with_plot + "\") "; //sends plot command with customisations list above
                    }

                    // One call sends the whole -PLOT answer list with activate false; the
                    // model-space string also carries the CMDECHO restore.
                    doc.SendStringToExecute(str, false, false, false);

                    // Queued after the plot with activate true; a bare (princ) evaluates silently.
                    str = "(princ) ";
                    doc.SendStringToExecute(str, true, false, false);

                    Util.DelaySystem(100);
                    bRes = true;
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString());
                }
            }
            return bRes;
        }
    }
}
