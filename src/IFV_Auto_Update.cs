/*
 * Runs a license check when the form is first shown. Only if that check passes does it write
 * version rows and detector driver rows into a read-only rich text log. Log gives each line a
 * timestamp in one color and the message in another, and CompruebaVersiones calls it once per row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace IFV_Auto_Update
{
    public partial class IFV_Auto_Update : Form
    {
        public Color negra = Color.Black;
        public Color rojo = Color.Red;

        public IFV_Auto_Update()
        {
            InitializeComponent();
        }

        private void IFV_Auto_Update_Shown(object sender, EventArgs e)
        {
            if (!comprobaciones.Licencia(this))
            {
                Log(negra, rojo, "No license found: nothing more is checked");
                return;
            }
            CompruebaVersiones();
        }

        public void CompruebaVersiones()
        {
            List<List<String>> versiones = comprobaciones.Versiones();
            // The count of the third list sets the loop bound. The first two lists are indexed in
            // step with it, so each must have at least that many entries.
            for (int i = 0; i < versiones[2].Count; i++)
            {
                Log(negra, negra, "Installed " + versiones[0][i] + ", online " + versiones[1][i] + ", update " + versiones[2][i]);
            }

            try
            {
                List<Boolean> detector = comprobaciones.DetectorType();
                List<String> drivers = comprobaciones.DriverDetector(detector[0], detector[1], detector[2]);
                // Drivers arrive as a flat list of triples: installed, online, update. The i + 2
                // bound drops an incomplete trailing triple, so seven entries give two lines.
                for (int i = 0; i + 2 < drivers.Count; i += 3)
                {
                    Log(negra, negra, "Driver installed " + drivers[i] + ", online " + drivers[i + 1] + ", update " + drivers[i + 2]);
                }
            }
            catch (Exception e)
            {
                Log(negra, rojo, "Error trying to obtain detector drivers--->" + e.Message);
            }
        }

        public void Log(Color colorHora, Color colorTexto, string texto)
        {
            // Putting the caret at the end first makes each SelectionColor apply to the text
            // appended next.
            richTextBox1.SelectionStart = richTextBox1.TextLength;
            richTextBox1.SelectionColor = colorHora;
            richTextBox1.AppendText(DateTime.Now.ToString("HH:mm:ss") + " ");
            richTextBox1.SelectionColor = colorTexto;
            richTextBox1.AppendText(texto + "\n");
        }
    }
}
