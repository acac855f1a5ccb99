/*
 * Wraps a run and exposes its run properties and the text of its first Text element. Each is
 * created on first access when missing, so even reading Text can add an empty Text element to the
 * run. Both are cached after first use.
 */
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLRun
    {
        public Run Handle = null;
        public OpenXMLRun(Run run)
        {
            Handle = run;
        }

        private OpenXMLRunProp _runProp = null;
        public OpenXMLRunProp Properties
        {
            get
            {
                if (_runProp == null)
                {
                    RunProperties rp = Handle.Descendants<RunProperties>().FirstOrDefault();
                    if (rp == null)
                    {
                        rp = new RunProperties();
                        // PrependChild is used because rPr must be the run's first child, ahead of
                        // any text.
                        Handle.PrependChild(rp);
                    }
                    _runProp = new OpenXMLRunProp(rp);
                }
                return _runProp;
            }
        }


        private Text _text = null;
        public string Text
        {
            get
            {
                if (_text == null)
                {
                    // Only the first Text is read or written. For a run holding "ab" and "cd",
                    // Text returns "ab", and setting "x" leaves "x" followed by "cd".
                    _text = Handle.Descendants<Text>().FirstOrDefault();
                    if (_text == null)
                    {
                        _text = new Text();
                        Handle.Append(_text);
                    }
                }
                return _text.InnerText;
            }
            set
            {
                if (_text == null)
                {
                    _text = Handle.Descendants<Text>().FirstOrDefault();
                    if (_text == null)
                    {
                        _text = new Text();
                        Handle.Append(_text);
                    }
                }
                _text.Text = value.ToString();

            }
        }
    }
}
