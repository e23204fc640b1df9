/*
 * xUnit tests for the update form and the comprobaciones methods. Each test runs in a private
 * temporary working folder that the constructor creates and Dispose removes. Servidor writes a
 * version list and a prefs file whose urlUpdate points at that folder. Copies of the test
 * assembly, whose product version is 10.0.0, are placed at the executable paths the checks look
 * for. Parallel runs are disabled because each test changes the process-wide working directory,
 * and one test also changes PATH.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IFV_Auto_Update.Tests
{
    /// <summary>
    /// Each test runs in a new working folder, where the program's C:\ paths are files of those literal names.
    /// </summary>
    public class Pruebas : IDisposable
    {
        const string Prefs = @"C:\GalnetixForView\IFV2_Prefs.txt";
        const string Conf = @"C:\GalnetixForView\GalnetixForAcquire\FlAcqForGalnetixConf.txt";
        // ProductVersion 10.0.0 (see the project file); the program's own is 1.0.0.
        static readonly string Instalado = typeof(Pruebas).Assembly.Location;

        /// <summary>
        /// This is captured before the constructor changes directory, so Dispose can restore it.
        /// </summary>
        readonly string anterior = Environment.CurrentDirectory;
        /// <summary>
        /// A GUID name gives every test instance its own folder, so no test sees files another test
        /// left behind.
        /// </summary>
        readonly string carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public Pruebas()
        {
            Directory.CreateDirectory(carpeta);
            Environment.CurrentDirectory = carpeta;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = anterior;
            // Restoring the directory first means the folder being deleted is no longer the
            // working directory.
            Directory.Delete(carpeta, true);
        }

        /// <summary>Fills the update folder and points urlUpdate at it.</summary>
        void Servidor(string prefs, string archivo, params string[] lineas)
        {
            File.WriteAllLines(archivo, lineas);
            // The caller's prefs text must end in a newline if it is not empty. The urlUpdate
            // value is the folder as a file URI with a trailing slash, so a name such as
            // version.txt resolves inside the folder.
            File.WriteAllText(Prefs, prefs + "urlUpdate=" + new Uri(carpeta + "/").AbsoluteUri + "\n");
        }

        static RichTextBox Registro(IFV_Auto_Update form)
        {
            // Single throws unless the form holds exactly one RichTextBox.
            return form.Controls.OfType<RichTextBox>().Single();
        }

        static string Texto(IFV_Auto_Update form)
        {
            return Registro(form).Text;
        }

        static bool EnRojo(IFV_Auto_Update form, string texto)
        {
            RichTextBox registro = Registro(form);
            int i = registro.Text.IndexOf(texto);
            if (i < 0) return false;
            registro.Select(i, texto.Length);
            // The color is compared by ARGB value, because Color equality also compares how the
            // color was named.
            return registro.SelectionColor.ToArgb() == System.Drawing.Color.Red.ToArgb();
        }

        [Fact]
        public void Inicio_SinServidorSql_RegistraLaLicenciaEnRojoYNoComprueba()
        {
            Servidor("databaseSQL=127.0.0.1\n", "version.txt", "IFV=11.0", "IFC=11.0", "THALES_DLL=11.0", "PACEXT=11.0", "AUTONOMO=11.0", "ATLAS=11.0", "FILTER=11.0", "VIEWORKS_DLL=11.0");
            var form = new IFV_Auto_Update();
            bool rojo = false;
            string texto = null;
            // Handlers run in subscription order, so this one follows the form's own Shown
            // handler. Closing the form ends Application.Run.
            form.Shown += (s, e) =>
            {
                rojo = EnRojo(form, "Error trying to obtain SQL license");
                texto = Texto(form);
                form.Close();
            };
            Application.Run(form);

            Assert.True(rojo, texto);
            Assert.DoesNotContain("online", texto);
        }

        [Fact]
        public void Versiones_ComparaLasInstaladasConLasOnline_YElFormularioLasMuestra()
        {
            // The expected flags show that versions are compared as versions, not strings. For
            // example, 10.0.0 against 10.0.1 gives true, against 9.5 gives false, and against
            // itself gives false.
            Servidor("", "version.txt", "IFV=11.0", "IFC=10.0.0", "THALES_DLL=9.5", "PACEXT=10.1", "AUTONOMO=10.0.0", "ATLAS=9.0", "FILTER=10.0.1", "VIEWORKS_DLL=10.0.0");
            foreach (string f in new[] { "IFV_net.exe", "GalnetixForCaptionDR5.exe", "FlAcqForGalnetixDll.dll", "IFC_PAC_Externo.exe",
                "IFC_Autonomous.exe", "IFC_Atlas.exe", "FlEnhancedFilterForGalnetixDll.dll", "FlAcqForGalnetixDllMFC_Vivix.dll" })
            {
                File.Copy(Instalado, @"C:\GalnetixForView\" + f);
            }

            var listas = comprobaciones.Versiones();

            Assert.Equal(Enumerable.Repeat("10.0.0", 8), listas[0]);
            Assert.Equal(new[] { "11.0", "10.0.0", "9.5", "10.1", "10.0.0", "9.0", "10.0.1", "10.0.0" }, listas[1]);
            Assert.Equal(new[] { "true", "false", "false", "true", "false", "false", "true", "false" }, listas[2]);
            var form = new IFV_Auto_Update();
            form.CompruebaVersiones();
            Assert.Contains("Installed 10.0.0, online 11.0, update true", Texto(form));
            Assert.Contains("Installed 10.0.0, online 9.0, update false", Texto(form));
        }

        [Fact]
        public void DetectorType_LeeElCodigoDelDetector()
        {
            Assert.Equal(new[] { false, false, false }, comprobaciones.DetectorType());
            // Each pair maps a DetectorType value to the index expected to be true. 0 maps to 0. 2
            // and " 3 " map to 1, with the spaces ignored. 4 and 5 map to 2. 1 maps to -1, which
            // matches no index, so all flags are false.
            foreach (var caso in new[] { Tuple.Create("0", 0), Tuple.Create("2", 1), Tuple.Create(" 3 ", 1), Tuple.Create("4", 2), Tuple.Create("5", 2), Tuple.Create("1", -1) })
            {
                File.WriteAllText(Conf, "DetectorType=" + caso.Item1 + "\n");
                // The configuration file is rewritten on every pass, so only the current value is
                // read.
                Assert.Equal(Enumerable.Range(0, 3).Select(i => i == caso.Item2), comprobaciones.DetectorType());
            }
        }

        [Fact]
        public void DriverDetector_ComparaLosDriversComoVersiones()
        {
            Servidor("", "versionDriver.txt", "Thales=10.5", "CSH=9.0", "VW=10.0.0", "XIPL=11.0");
            string path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // The first bin folder on PATH gets a copy of the program's own assembly, at
                // version 1.0.0. The last gets the test assembly, at 10.0.0. The expected
                // installed 10.0.0 shows that the PixRadB copy is the one reported.
                Environment.SetEnvironmentVariable("PATH", @"PixRadA\bin" + Path.PathSeparator + "/usr/bin" + Path.PathSeparator + @"PixRadB\bin");
                File.Copy(typeof(IFV_Auto_Update).Assembly.Location, @"PixRadA\bin\pixrad-calib-proc.exe");
                File.Copy(Instalado, @"PixRadB\bin\pixrad-calib-proc.exe");
                Assert.Equal(new[] { "10.0.0", "10.5", "true" }, comprobaciones.DriverDetector(true, false, false));

                File.Copy(Instalado, @"C:\Program Files\Carestream\DIP\bin\Carestream.Integration.GUI.Framework.exe");
                Assert.Equal(new[] { "10.0.0", "9.0", "false" }, comprobaciones.DriverDetector(false, true, false));

                File.Copy(Instalado, @"C:\VIVIX_SDK\Tools\ViVIX Setup\VIVIX_Setup.exe");
                File.Copy(Instalado, @"C:\XIPL\STUDIO_X64\XIPL.STUDIO.exe");
                // The third flag is expected to give two triples, VW first and then XIPL.
                Assert.Equal(new[] { "10.0.0", "10.0.0", "false", "10.0.0", "11.0", "true" }, comprobaciones.DriverDetector(false, false, true));

                Environment.SetEnvironmentVariable("PATH", "/usr/bin");
                // With no pixrad folder on PATH and DetectorType 0, the test expects the lookup to
                // throw. CompruebaVersiones should log the red error instead of failing.
                File.WriteAllText(Conf, "DetectorType=0\n");
                var form = new IFV_Auto_Update();
                form.CompruebaVersiones();
                Assert.True(EnRojo(form, "Error trying to obtain detector drivers--->"), Texto(form));
            }
            finally
            {
                // PATH is shared by the whole process, so it is restored even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void EjecutoMuestroLineas_MuestraLaSalidaSinBloquearse()
        {
            var form = new IFV_Auto_Update();
            bool resultado = false;
            // The script prints 100 lines, each zero-padded to 1000 digits; for example, 1 becomes
            // 999 zeros then 1. The call runs on a thread with a 30-second join, so a run that
            // never returns fails the test instead of hanging it.
            var ejecucion = new Thread(() => resultado = comprobaciones.ejecutoMuestroLineas("/bin/sh", "-c \"for i in $(seq 100); do printf '%01000d\\n' $i; done\"", form));
            // A background thread cannot keep the test process alive if the run hangs.
            ejecucion.IsBackground = true;
            ejecucion.Start();

            Assert.True(ejecucion.Join(TimeSpan.FromSeconds(30)), "the program hangs");
            Assert.True(resultado);
            Assert.Contains(new string('0', 999) + "1\n", Texto(form));
            Assert.Contains(new string('0', 997) + "100\n", Texto(form));
            // A program that does not exist is expected to return false and log the red execute
            // error.
            Assert.False(comprobaciones.ejecutoMuestroLineas("/no/such/program", "", form));
            Assert.True(EnRojo(form, "Error trying to obtain execute process--->"));
        }

        [Fact]
        public void Copia_CambiaSoloElOrigenDelPrincipioYSobrescribe()
        {
            // The inner folder named upd checks that only the leading source path is replaced.
            // upd/a/upd/b.txt must end up at out/a/upd/b.txt.
            Directory.CreateDirectory("upd/a/upd");
            File.WriteAllText("upd/a/upd/b.txt", "b");
            File.WriteAllText("upd/c.txt", "nuevo");
            Directory.CreateDirectory("out");
            // A file that already exists in the target checks that the copy overwrites it.
            File.WriteAllText("out/c.txt", "viejo");

            comprobaciones.CopyFilesRecursively("upd", "out");

            Assert.Equal("b", File.ReadAllText("out/a/upd/b.txt"));
            Assert.Equal("nuevo", File.ReadAllText("out/c.txt"));

            File.WriteAllText(@"orig\sub\a.dll", "dll");
            // The relative name under orig should reappear under dest with a result of true. A
            // missing source gives false.
            Assert.True(comprobaciones.CopioArchivoConDirectorio("orig", @"sub\a.dll", "dest"));
            Assert.Equal("dll", File.ReadAllText(@"dest\sub\a.dll"));
            Assert.False(comprobaciones.CopioArchivoConDirectorio("orig", "falta.dll", "dest"));
        }

        [Fact]
        public void EstaCorriendo_BuscaElProcesoPorNombre()
        {
            Assert.True(comprobaciones.EstaCorriendo(Process.GetCurrentProcess().ProcessName));
            Assert.False(comprobaciones.EstaCorriendo("no-such-program-" + Guid.NewGuid()));
        }

        [Fact]
        public void Preferencias_LaUltimaGanaYAñadoPrefConservaLasDemas()
        {
            File.WriteAllText("prefs.txt", "clave=uno\notra=x\nclave=dos\n");
            // The key appears twice and the later value, dos, is expected. A missing key or a
            // missing file yields the default.
            Assert.Equal("dos", comprobaciones.preferencia("clave=", "defecto", "prefs.txt"));
            Assert.Equal("defecto", comprobaciones.preferencia("falta=", "defecto", "prefs.txt"));
            Assert.Equal("defecto", comprobaciones.preferencia("clave=", "defecto", "no-existe.txt"));

            // After the append, the key that was already present must still be readable.
            comprobaciones.AñadoPref("nueva=3", "prefs.txt");

            Assert.Equal("3", comprobaciones.preferencia("nueva=", "defecto", "prefs.txt"));
            Assert.Equal("x", comprobaciones.preferencia("otra=", "defecto", "prefs.txt"));
        }

        [Fact]
        public void PongoFecha_EscribeLaFechaEnIngles()
        {
            // 1 takes st, 22 takes nd and 23 takes rd, while 11 takes th. Month 13 must throw
            // ArgumentException or a subclass of it.
            Assert.Equal("1st January 2020", comprobaciones.PongoFecha(1, 1, 2020));
            Assert.Equal("22nd March 2021", comprobaciones.PongoFecha(22, 3, 2021));
            Assert.Equal("23rd December 1999", comprobaciones.PongoFecha(23, 12, 1999));
            Assert.Equal("11th May 2022", comprobaciones.PongoFecha(11, 5, 2022));
            Assert.ThrowsAny<ArgumentException>(() => comprobaciones.PongoFecha(1, 13, 2020));
        }

        [Fact]
        public void ExtraigoZip_SP_LeeLosNombresEnLaPaginaDeCodigo850()
        {
            // Entry names are written with code page 850, and the non-ASCII letters in them test
            // that the extraction reads them back in the same code page.
            using (var zip = new ZipArchive(File.Create("update.zip"), ZipArchiveMode.Create, false, Encoding.GetEncoding(850)))
            using (var escritor = new StreamWriter(zip.CreateEntry("Año/señal.txt").Open()))
            {
                escritor.Write("ok");
            }

            comprobaciones.ExtraigoZip_SP("update.zip", "destino");

            // The expected path shows that the folder inside the entry name is created under
            // destino.
            Assert.Equal("ok", File.ReadAllText(Path.Combine("destino", "Año", "señal.txt")));
        }
    }
}
