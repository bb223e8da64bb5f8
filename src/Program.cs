/*
 * Keeps the application's settings in static fields, loads them from an ini file beside the
 * executable before the main form opens, and writes them back on request. Each file line is a
 * two-letter key followed directly by its value, for example "LL9900" or "MT1". If the file is
 * missing, the defaults are written out first and then read back.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace CYVOLOR
{
    static class Program
    {
        /// <summary>
        /// Static fields initialise in textual order, so ExeFolder must stay above the paths built
        /// from it.
        /// </summary>
        public static string ExeFolder = Path.GetDirectoryName(Application.ExecutablePath);
        public static string StampEditorPath = ExeFolder + @"\Stampw.exe";

        public static string ConfigPath = ExeFolder + @"\CYVOLOR.ini";
        /// <summary>
        /// These defaults hold whenever the ini file lacks a key, and they are what a fresh file
        /// receives.
        /// </summary>
        public static int LeftLightT = 9900;
        public static int RightLightT = 9900;
        public static int CenterLightT = 9900;
        public static bool EnableEditMode = false;
        public static bool EnableAdvancedMotor = false;
        public static bool EnableAdvancedCond = false;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Settings are read before frmMain is constructed, so the form sees the loaded values
            // rather than the defaults.
            LoadApplicationSettings();
            Application.Run(new frmMain());
        }
		
		public static void LoadApplicationSettings()
		{
			if(!File.Exists(ConfigPath))
			{
				// If this write fails, the reader below fails as well, shows the error and leaves
				// every default in place.
				SaveSettings();
			}
			
			StreamReader r;
			try{
				r = new StreamReader(ConfigPath);
			}
			catch (Exception ex)
			{
				ErrorShow(ex);
				return;
			}
			
			while(r.Peek() >= 0)
			{
				string tstr = r.ReadLine();
				// A line of two characters or fewer, such as a bare "LL", carries no value and is
				// skipped.
				if(tstr.Length > 2)
				{
					// A light value that is not a number shows the error; that field keeps its value and
					// the lines after it are still read.
					try{
						// Keys not listed here are ignored.
						switch(tstr.Substring(0, 2))
						{
							case "LL":
								{
									LeftLightT = Convert.ToInt32(tstr.Substring(2));
									break;
								}
							case "LR":
								{
									RightLightT = Convert.ToInt32(tstr.Substring(2));
									break;
								}
							case "LC":
								{
									CenterLightT = Convert.ToInt32(tstr.Substring(2));
									break;
								}
							case "MT":
								{
									// Only an exact "0" turns the flag off; "MT1", "MT2" or "MTx"
									// all turn it on.
									if(tstr.Substring(2) == "0")
									{
										EnableAdvancedMotor = false;
									}
									else
									{
										EnableAdvancedMotor = true;
									}
									break;
								}
                            case "CN":
                                {
                                    if (tstr.Substring(2) == "0")
                                    {
                                        EnableAdvancedCond = false;
                                    }
                                    else
                                    {
                                        EnableAdvancedCond = true;
                                    }
                                    break;
                                }
                            case "ED":
								{
									if(tstr.Substring(2) == "0")
									{
										EnableEditMode = false;
									}
									else
									{
										EnableEditMode = true;
									}
									break;
								}

						}
					}
					catch (Exception ex)
					{
						ErrorShow(ex);
					}
				}
			}
			r.Close();
		}
		
		public static void ErrorShow(Exception e)
		{
			MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK);
		}
		
		/// <summary>
		/// Overwrites the whole file. The reader matches lines by key, so the written order of the
		/// keys does not matter.
		/// </summary>
		public static void SaveSettings()
		{
			StreamWriter w;
			try{
				w = new StreamWriter(ConfigPath);
			}
			catch (Exception ex)
			{
				ErrorShow(ex);
				return;
			}
			
			w.WriteLine("LL" + LeftLightT.ToString());
			w.WriteLine("LC" + CenterLightT.ToString());
			w.WriteLine("LR" + RightLightT.ToString());
			// Booleans are stored as 1 or 0 so that LoadApplicationSettings reads them back
			// unchanged.
			int onoff = 0;
			if(EnableEditMode)
			{
				onoff = 1;
			}
			else
			{
				onoff = 0;
			}
			w.WriteLine("ED" + onoff.ToString());
            if (EnableAdvancedMotor)
            {
                onoff = 1;
            }
            else
            {
                onoff = 0;
            }
			w.WriteLine("MT" + onoff.ToString());
            if (EnableAdvancedCond)
            {
                onoff = 1;
            }
            else
            {
                onoff = 0;
            }
			w.WriteLine("CN" + onoff.ToString());
			w.Flush();
			w.Close();
		}
    }
}
