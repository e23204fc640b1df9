/*
 * Static helpers for an updater that read key=value preference files, check a SQL table and
 * compare installed file versions against version lists downloaded from a URL found in the
 * preferences. Each version check returns parallel string lists: installed version, remote
 * version, and "true" when the installed one is older. Other helpers run a process, copy files or
 * folders, append a preference line and extract a zip. Messages go to the IFV_Auto_Update object
 * passed as padre through its Log method and colour fields. No state is kept between calls; every
 * preference lookup reads its file from disk again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data.SqlClient;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.IO.Compression;

namespace IFV_Auto_Update
{
    class comprobaciones
    {
        public static bool EstaCorriendo(string file)
        {
            // GetProcessesByName matches the bare process name, so the caller passes it without
            // ".exe"; any local process with that name makes the result true.
            Process[] pname = Process.GetProcessesByName(file);
            if (pname.Length == 0) return false;
            else return true;

        }


        /// <summary>
        /// Returns the text after the prefix on the matching line, or defecto when the file can't
        /// be read or has no match; the value is not trimmed, so callers such as DetectorType trim
        /// it themselves.
        /// </summary>
        public static string preferencia(string pref, string defecto, string ruta)
        {
            string resultado = defecto;

            try
            {
                string line;
                // Read the file line by line.
                StreamReader file = new StreamReader(ruta, Encoding.GetEncoding("iso-8859-1"));
                // The loop keeps reading after a match, so the last matching line wins: with
                // "urlUpdate=a" and later "urlUpdate=b" the result is "b".
                while ((line = file.ReadLine()) != null)
                {
                    // The prefix passed in includes the "=", so a key that only starts with the
                    // same letters, such as "urlUpdateX=", does not match.
                    if (line.StartsWith(pref))
                    {
                        resultado = line.Substring(pref.Length);

                    }
                }

                file.Close();
            }
            catch
            {
            }
            return resultado;
        }



        /// <summary>
        /// Returns true when the query on tbl_system yields at least one row. Only SqlException is
        /// caught, logged in red, and turned into false.
        /// </summary>
        public static bool Licencia(IFV_Auto_Update padre)
        {
            // preferencias para el camino a mi base de datos...
            string databaseSQL = preferencia("catalogoSQL=", "HolaMundo", @"C:\GalnetixForView\IFV2_Prefs.txt");
            // The initial catalog comes from the "catalogoSQL=" key and the data source from the
            // "databaseSQL=" key, each read from the same preferences file.
            string serverSQL = preferencia("databaseSQL=", "HolaMundo", @"C:\GalnetixForView\IFV2_Prefs.txt");

            // my connection
            SqlConnection myConnection = new SqlConnection();
            myConnection.ConnectionString = "Password=YOUR_PASSWORD;Persist Security info=True;User ID=sa; initial catalog="
                + databaseSQL + "; Data Source=" + serverSQL;

            bool CDdetector = false;
            bool Tipoimpresora = false;
            try
            {
                myConnection.Open();
                string sql_cs = "SELECT CD, Impresora From tbl_system";
                using (SqlCommand command = new SqlCommand(sql_cs, myConnection))
                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CDdetector = reader.GetBoolean(0);
                            // The flag is set on every row read, so any row makes the method
                            // return true whatever the column values are.
                            Tipoimpresora = true;

                        }
                    }
                }
            }
            catch (SqlException e)
            {
                padre.Log(padre.negra, padre.rojo, "Error trying to obtain SQL license--->" + e.Message.ToString());
                Tipoimpresora = false;

            }
            finally
            {
                // Close runs in finally so the connection is released after both a failed and a
                // successful query.
                myConnection.Close();
            }
            return Tipoimpresora;
        }

        /// <summary>
        /// Returns three lists in this order: installed versions, remote versions and
        /// "true"/"false" flags, with index i meaning the same component in each list. Any
        /// exception is swallowed, so the lists can come back shorter or empty, and callers must
        /// check their counts.
        /// </summary>
        public static List<List<String>> Versiones()
        {
            List<List<String>> Sal = new List<List<String>>();
            List<String> ListaVersiones = new List<String>();
            List<String> SoloVersiones = new List<String>();
            List<String> ListaBooleana = new List<String>();

            try
            {

                string urlUpdate = preferencia("urlUpdate=", "https://updates.example/", @"C:\GalnetixForView\IFV2_Prefs.txt");
                using (WebClient myWebClient = new WebClient())
                {
                    // The remote file is saved under a relative name, so it lands in the process's
                    // current working directory, and the read below depends on that same
                    // directory.
                    myWebClient.DownloadFile(urlUpdate + "version.txt", "versionupdate.txt");
                }
                List<String> arrLine = TXT_leer_lineas_archivoSolo("versionupdate.txt");
                SoloVersiones.Add(arrLine[0].Replace("IFV=", ""));
                SoloVersiones.Add(arrLine[1].Replace("IFC=", ""));
                SoloVersiones.Add(arrLine[2].Replace("THALES_DLL=", ""));
                SoloVersiones.Add(arrLine[3].Replace("PACEXT=", ""));
                SoloVersiones.Add(arrLine[4].Replace("AUTONOMO=", ""));
                SoloVersiones.Add(arrLine[5].Replace("ATLAS=", ""));
                SoloVersiones.Add(arrLine[6].Replace("FILTER=", ""));
                SoloVersiones.Add(arrLine[7].Replace("VIEWORKS_DLL=", ""));

                // These paths must stay in the same order as the remote lines above so that index
                // i pairs matching components.
                ListaVersiones.Add(VersionInstalada(@"C:\GalnetixForView\IFV_net.exe"));
                ListaVersiones.Add(VersionInstalada(@"C:\GalnetixForView\GalnetixForCaptionDR5.exe"));
                ListaVersiones.Add(VersionInstalada(@"C:\GalnetixForView\FlAcqForGalnetixDll.dll"));
                ListaVersiones.Add(VersionInstalada(@"C:\GalnetixForView\IFC_PAC_Externo.exe"));
                ListaVersiones.Add(VersionInstalada(@"C:\GalnetixForView\IFC_Autonomous.exe"));
                ListaVersiones.Add(VersionInstalada(@"C:\GalnetixForView\IFC_Atlas.exe"));
                ListaVersiones.Add(VersionInstalada(@"C:\GalnetixForView\FlEnhancedFilterForGalnetixDll.dll"));
                ListaVersiones.Add(VersionInstalada(@"C:\GalnetixForView\FlAcqForGalnetixDllMFC_Vivix.dll"));

                for (int i = 0; i < SoloVersiones.Count(); i++)
                {
                    Version v1 = new Version(ListaVersiones[i]);
                    Version v2 = new Version(SoloVersiones[i]);
                    int cmp = v1.CompareTo(v2);
                    if (cmp < 0)
                        ListaBooleana.Add("true");
                    else
                        ListaBooleana.Add("false");

                }

            }
            catch
            {
            }
            Sal.Add(ListaVersiones);
            Sal.Add(SoloVersiones);
            Sal.Add(ListaBooleana);
            return Sal;
        }



        public static string VersionInstalada(string file)
        {
            string version = "0.0.0.0";
            if (File.Exists(file))
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(file);
                // ProductVersion is the string from the file's version resource, which may use ",
                // " separators; DriverDetector normalises it before parsing.
                version = fvi.ProductVersion;
            }

            return version;
        }

        /// <summary>
        /// File.Open with FileMode.Open throws when the file is missing; both callers make this
        /// call inside a try block.
        /// </summary>
        public static List<String> TXT_leer_lineas_archivoSolo(string archivo)
        {
            List<String> datos = new List<String>();

            string line;
            using (StreamReader file = new StreamReader(File.Open(archivo, FileMode.Open), Encoding.UTF8))
            {
                while ((line = file.ReadLine()) != null)
                {
                    datos.Add(line);
                }
            }
            return datos;
        }


        /// <summary>
        /// Devuelve true o false las variables a seleccionar, en el caso de Thales debe devolver un true
        /// en [0], en el caso de CSH un true en [1] , un true en [2] en el caso de VW
        /// </summary>
        /// <returns></returns>
        public static List<Boolean> DetectorType()
        {
            List<Boolean> ListaBooleana = new List<Boolean>();
            // Trim removes spaces left by preferencia. If the file or key is missing, the default
            // value matches no case below and all three flags stay false.
            string Detector = preferencia("DetectorType=", "HolaMundo", @"C:\GalnetixForView\GalnetixForAcquire\FlAcqForGalnetixConf.txt").Trim();
            bool ITHALES = false, ICSH = false, IVieworks = false;
            // At most one flag is set: "0" gives index 0, "2" or "3" give index 1, "4" or "5" give
            // index 2, and anything else, such as "1", leaves all false.
            if (Detector.Equals("0"))
                ITHALES = true;
            else if (Detector.Equals("2") || Detector.Equals("3"))
                ICSH = true;
            else if (Detector.Equals("4") || Detector.Equals("5"))
                IVieworks = true;
            ListaBooleana.Add(ITHALES);
            ListaBooleana.Add(ICSH);
            ListaBooleana.Add(IVieworks);



            return ListaBooleana;
        }

        /// <summary>
        /// Only the first true flag is handled, checked in parameter order. That branch adds
        /// triples of installed version, remote version and "true"/"false"; the last branch adds
        /// two triples (six entries). With no flag set the list is empty.
        /// </summary>
        public static List<string> DriverDetector(bool isThales, bool isCSH, bool isVW)
        {
            List<String> ListaVersiones = new List<String>();
            List<String> SoloVersiones = new List<String>();

            try
            {
                //Conector para la actualizacion de versiones de detectores en concreto
                string urlUpdate = preferencia("urlUpdate=", "https://updates.example/", @"C:\GalnetixForView\IFV2_Prefs.txt");
                using (WebClient myWebClient = new WebClient())
                {
                    // The download failure is swallowed by the catch below, so SoloVersiones may
                    // stay empty while the branches that follow still index it.
                    myWebClient.DownloadFile(urlUpdate + "versionDriver.txt", "versionDriverupdate.txt");
                }
                //Versiones nuevas
                List<String> arrLine = TXT_leer_lineas_archivoSolo("versionDriverupdate.txt");
                SoloVersiones.Add(arrLine[0].Replace("Thales=", ""));
                SoloVersiones.Add(arrLine[1].Replace("CSH=", ""));
                SoloVersiones.Add(arrLine[2].Replace("VW=", ""));
                SoloVersiones.Add(arrLine[3].Replace("XIPL=", ""));

            }
            catch
            {
            }
            if (isThales)
            {
                List<String> listaRutas = new List<String>();
                // Each PATH entry is expanded and kept only if it contains both substrings;
                // Contains is case-sensitive, so "pixrad" would not match.
                string variablesDelSistema = Environment.GetEnvironmentVariable("PATH");
                string[] rutas = variablesDelSistema.Split(Path.PathSeparator);

                foreach (var r in rutas)
                {
                    string ruta = Environment.ExpandEnvironmentVariables(r);
                    if (ruta.Contains(@"PixRad") && ruta.Contains(@"bin"))
                    {
                        listaRutas.Add(ruta);
                    }
                }

                List<string> lstVersionesInstaladas = new List<string>();

                foreach (var ruta in listaRutas)
                {
                    lstVersionesInstaladas.Add(VersionInstalada(ruta + @"\pixrad-calib-proc.exe"));
                }


                int indice = 0;
                if (lstVersionesInstaladas.Count > 1)
                {
                    for (int i = 1; i < lstVersionesInstaladas.Count(); i++)
                    {
                        try
                        {
                            // Commas become dots and spaces are removed, so a resource string like
                            // "2, 1, 0, 0" parses as 2.1.0.0.
                            Version v1 = new Version(lstVersionesInstaladas[indice].Replace(",", ".").Replace(" ", ""));
                            Version v2 = new Version(lstVersionesInstaladas[i].Replace(",", ".").Replace(" ", ""));
                            int cmp = v1.CompareTo(v2);
                            if (cmp < 0)
                                indice = i;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }


                // The chosen string is normalised the same way as in the loop, so the Version
                // parse below accepts it.
                string ThalesVersion = lstVersionesInstaladas[indice].Replace(",", ".").Replace(" ", "");

                ListaVersiones.Add(ThalesVersion);
                ListaVersiones.Add(SoloVersiones[0]);


                Version version_1 = new Version(ThalesVersion);
                Version version_2 = new Version(SoloVersiones[0]);
                int compareVersion = version_1.CompareTo(version_2);
                string ResultadoComparaVersion = "false";
                if (compareVersion < 0) ResultadoComparaVersion = "true";
                ListaVersiones.Add(ResultadoComparaVersion);


            }
            else if (isCSH)
            {


                // Same triple layout as the first branch, using SoloVersiones[1]; only the
                // installed side needs the comma and space normalisation, and the raw installed
                // string is what gets stored.
                var file = @"C:\Program Files\Carestream\DIP\bin\Carestream.Integration.GUI.Framework.exe";
                string CSHVersion = VersionInstalada(file);
                // If the download failed, SoloVersiones is empty and indexing it throws.
                Int32 compareVersion = new Version(CSHVersion.Replace(",", ".").Replace(" ", "")).CompareTo(new Version(SoloVersiones[1]));
                string ResultadoComparaVersion = "false";
                if (compareVersion < 0) ResultadoComparaVersion = "true";

                ListaVersiones.Add(CSHVersion);
                ListaVersiones.Add(SoloVersiones[1]);
                ListaVersiones.Add(ResultadoComparaVersion);

            }
            else if (isVW)
            {
                var file = @"C:\VIVIX_SDK\Tools\ViVIX Setup\VIVIX_Setup.exe";
                string VWVersion = VersionInstalada(file);
                Int32 compareVersion = new Version(VWVersion.Replace(",", ".").Replace(" ", "")).CompareTo(new Version(SoloVersiones[2]));
                string ResultadoComparaVersion = "false";
                if (compareVersion < 0) ResultadoComparaVersion = "true";

                ListaVersiones.Add(VWVersion);
                ListaVersiones.Add(SoloVersiones[2]);
                ListaVersiones.Add(ResultadoComparaVersion);

                // A second triple for another executable, compared with SoloVersiones[3], is
                // appended after the first, giving six entries in total.
                var file2 = @"C:\XIPL\STUDIO_X64\XIPL.STUDIO.exe";
                string XIPLVersion = VersionInstalada(file2);
                Int32 compareVersion2 = new Version(XIPLVersion.Replace(",", ".").Replace(" ", "")).CompareTo(new Version(SoloVersiones[3]));
                string ResultadoComparaVersion2 = "false";
                if (compareVersion2 < 0) ResultadoComparaVersion2 = "true";

                ListaVersiones.Add(XIPLVersion);
                ListaVersiones.Add(SoloVersiones[3]);
                ListaVersiones.Add(ResultadoComparaVersion2);
            }
            return ListaVersiones;
        }





        public static bool ejecutoMuestroLineas(string rutabinario, string argumentos, IFV_Auto_Update padre)
        {
            var Sal = true;
            try
            {

                // Every output line is logged with padre.negra for both colour arguments; only a
                // failure to start or read uses padre.rojo.
                Process myProcess = new Process();

                myProcess.StartInfo = new ProcessStartInfo
                {
                    FileName = rutabinario,
                    Arguments = argumentos,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                myProcess.Start();

                // Standard output is read line by line into the log before waiting, so a child
                // that writes a lot can't fill the pipe and block. The exit code is not checked:
                // true only means the process started and ended.
                string linea;
                while ((linea = myProcess.StandardOutput.ReadLine()) != null)
                {
                    padre.Log(padre.negra, padre.negra, linea);
                }
                myProcess.WaitForExit();


            }
            catch (Exception e)
            {
                padre.Log(padre.negra, padre.rojo, "Error trying to obtain execute process--->" + e.Message);
                Sal = false;
            }
            return Sal;
        }

        /// <summary>
        /// Copia todos los directorios y archivos del origen al destino.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="targetPath"></param>
        public static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            //Now Create all of the directories
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                // Only the leading sourcePath is swapped, so a path that repeats that text keeps it.
                Directory.CreateDirectory(targetPath + dirPath.Substring(sourcePath.Length));
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                // The third argument lets existing files be overwritten; any exception goes
                // straight to the caller.
                File.Copy(newPath, targetPath + newPath.Substring(sourcePath.Length), true);

            }
        }


        /// <summary>
        /// Funcion para copiar un determinado archivo a un nuevo directorio dado
        /// </summary>
        /// <param name="Pathorigen"> camino del origen</param>
        /// <param name="NombreArchivo">pongo nombre archivo/ carpeta </param>
        /// <param name="Pathdestino"> camino del destino</param>
        public static bool CopioArchivoConDirectorio(string Pathorigen, string NombreArchivo, string Pathdestino)
        {
            var Sal = true;
            try
            {

                // For a name like "sub\dir\f.dll" the loop joins every part except the last,
                // giving "sub\dir\", so the folder exists in the destination before the copy.
                if (NombreArchivo.Contains(@"\"))
                {
                    String[] arrLine = NombreArchivo.Split('\\');
                    string acumulo = "";
                    for (int i = 0; i < arrLine.Count() - 1; i++)
                    {
                        acumulo = acumulo + arrLine[i] + @"\";
                    }
                    Directory.CreateDirectory(Pathdestino + @"\" + acumulo);
                }
                // Overwrites an existing file. Any failure, including a missing source, gives
                // false with the message written to the console.
                File.Copy(Pathorigen + @"\" + NombreArchivo, Pathdestino + @"\" + NombreArchivo, true);

            }
            catch (Exception e)
            {
                Sal = false;
                Console.WriteLine("ERROR--> CopioArchivoConDirectorio(): " + e.Message);
            }
            return Sal;
        }



        public static void AñadoPref(String nuevaPref, string ruta)
        {
            string texto = " ";
            // The read is outside the try, so a missing or unreadable file throws to the caller,
            // while write failures below are swallowed.
            using (StreamReader sr = new StreamReader(ruta, Encoding.GetEncoding("iso-8859-1")))
            {
                texto = sr.ReadToEnd();
                sr.Close();
            }
            // The new text is the old content plus a newline and the new line. Both reading and
            // writing use a single-byte encoding, so it is always longer than the old file, and
            // writing from the start with FileMode.Open (which does not truncate) still replaces
            // all of it.
            texto = texto + "\n" + nuevaPref;

            try
            {
                using (FileStream fs = new FileStream(ruta, FileMode.Open))
                {
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("iso-8859-1")))
                    {
                        sw.WriteLine(texto);
                        sw.Close();
                    }
                    fs.Close();
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// imprime la fecha en inglés como "1st January 2020"
        /// </summary>
        /// <param name="dia"></param>
        /// <param name="mes"></param>
        /// <param name="año"></param>
        /// <returns></returns>
        public static string PongoFecha(Int32 dia, Int32 mes, Int32 año)
        {
            string tiempo = "";
            // Only 1, 21, 31 get "st", only 2, 22 get "nd" and only 3, 23 get "rd", so 11, 12 and
            // 13 fall to "th" as English requires.
            if ((dia == 1) || (dia == 21) || (dia == 31)) tiempo += dia + "st ";
            else if ((dia == 2) || (dia == 22)) tiempo += dia + "nd ";
            else if ((dia == 3) || (dia == 23)) tiempo += dia + "rd ";
            else tiempo += dia + "th ";

            CultureInfo ci = new CultureInfo("en-US");
            // The year and day only make a valid DateTime for looking up the month name; mes
            // outside 1–12 throws ArgumentOutOfRangeException. Month 3 with en-US gives "March",
            // and the año argument is appended as given.
            DateTime d1 = new DateTime(2020, mes, 1);

            tiempo += d1.ToString("MMMM", ci) + " " + año;

            return tiempo;
        }

        public static void ExtraigoZip_SP(String Zipfile_source, String unzipFolder_destiny)
        {
            // The thread culture is saved so it can be restored in finally whether or not
            // extraction succeeds.
            var culturaActual = Thread.CurrentThread.CurrentCulture;

            try
            {
                //Fuerzo al cliente que el sitema me extraiga en el codigo de pagina oem del sistema
                //BUG 0037258: Failure downloading and extracting using Auto - Update.

                Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
                // The OEM code page of the culture set just above decodes the entry names in the
                // archive, so extraction does not depend on the thread's earlier culture.
                ZipFile.ExtractToDirectory(Zipfile_source, unzipFolder_destiny, Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culturaActual;
            }
        }
    }
}
