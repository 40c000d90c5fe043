/*
 * Reads and writes INI-style settings files, holding top-level name/value pairs in Values and
 * named sections in Sections, all keyed case-insensitively. A caller sets FileName and then calls
 * Load, which parses the file into those dictionaries; ReadSetting and WriteSetting then query and
 * change them in memory, and Save rewrites the whole file from them. Load never empties the
 * dictionaries first, so it merges into whatever is already held unless Clear is called before it.
 * Numbers are stored as invariant-culture text. Both file operations retry on IOException,
 * sleeping 10 ms between attempts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Globalization;

namespace solroNor.Configuration
{
    /// <summary>
    /// Thrown by Load and Save when FileName is null or empty.
    /// </summary>
    [Serializable()]
    public class MissingPropertyException : System.Exception
    {
        public MissingPropertyException() : base() { }
        public MissingPropertyException(string message) : base(message) { }
        public MissingPropertyException(string message, System.Exception inner) : base(message, inner) { }

        protected MissingPropertyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }

    /// <summary>
    /// Thrown by Load for a section header with no closing bracket or with nothing between the
    /// brackets.
    /// </summary>
    [Serializable()]
    public class FileSyntaxException : System.Exception
    {
        public FileSyntaxException() : base() { }
        public FileSyntaxException(string message) : base(message) { }
        public FileSyntaxException(string message, System.Exception inner) : base(message, inner) { }

        protected FileSyntaxException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }

    [Serializable()]
    public class ValueDictionary : System.Collections.Generic.Dictionary<string, string>
    {
        protected ValueDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Keys are compared ignoring case under the current culture, so "Port" and "PORT" name the
        /// same setting.
        /// </summary>
        public ValueDictionary() : base(StringComparer.CurrentCultureIgnoreCase) { }
    }

    [Serializable()]
    public class SectionDictionary : System.Collections.Generic.Dictionary<string, ValueDictionary>
    {
        protected SectionDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Section names ignore case the same way, so "[Net]" and "[NET]" share one
        /// ValueDictionary.
        /// </summary>
        public SectionDictionary() : base(StringComparer.CurrentCultureIgnoreCase) { }
    }

    public class ConfigurationFile
    {
        private string _FileName;
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                _FileName = value;
            }
        }

        public ValueDictionary Values
        {
            get
            {
                return _Values;
            }
        }
        private ValueDictionary _Values = new ValueDictionary();

        public SectionDictionary Sections
        {
            get
            {
                return _Sections;
            }
        }
        private SectionDictionary _Sections = new SectionDictionary();


        /// <summary>
        /// Used only by Save when Encoding is null. It is UTF-16, and Save writes its byte order
        /// mark, so a later Load with no Encoding set can still detect UTF-16 from that mark.
        /// </summary>
        private Encoding _DefaultEncoding = System.Text.Encoding.Unicode;

        /// <summary>
        /// When null, Load lets File.ReadAllText detect the encoding and Save falls back to
        /// _DefaultEncoding.
        /// </summary>
        private Encoding _Encoding;
        public Encoding Encoding
        {
            get
            {
                return _Encoding;
            }
            set
            {
                _Encoding = value;
            }
        }

        /// <summary>
        /// A null or empty section targets the top-level Values. Otherwise the section is created
        /// on demand, so a write can add a section that Save will later emit as a header.
        /// </summary>
        public void WriteSetting(string section, string name, string value)
        {
            ValueDictionary values;

            if (string.IsNullOrEmpty(section)) {
                values = _Values;
            } else {
                if (!_Sections.ContainsKey(section)) {
                    _Sections.Add(section, new ValueDictionary());
                }
                values = _Sections[section];
            }

            if (!values.ContainsKey(name)) {
                values.Add(name, value);
            } else {
                values[name] = value;
            }
        }
        public void WriteSetting(string section, string name, int value)
        {
            // Invariant culture keeps the text parseable by the matching ReadSetting under any
            // thread culture, e.g. 1.5 is stored as "1.5", never "1,5".
            string svalue = value.ToString(CultureInfo.InvariantCulture);
            WriteSetting(section, name, svalue);
        }

        public void WriteSetting(string section, string name, double value)
        {
            string svalue = value.ToString(CultureInfo.InvariantCulture);
            WriteSetting(section, name, svalue);
        }

        /// <summary>
        /// Unlike WriteSetting, a missing section is not created here. A name loaded without '=' is
        /// stored with a null value, so this overload returns null for it rather than defaultValue.
        /// </summary>
        public string ReadSetting(string section, string name, string defaultValue)
        {
            string result;
            ValueDictionary values;

            if (string.IsNullOrEmpty(section)) {
                values = _Values;
            } else {
                if(!_Sections.ContainsKey(section)) {
                    return defaultValue;
                }
                values = _Sections[section];
            }

            if (!values.ContainsKey(name)) {
                return defaultValue;
            }

            result = values[name];
            return result;
        }

        public int ReadSetting(string section, string name, int defaultValue)
        {
            int result;

            // Passing null as the default makes null mean "absent or bare name", and both cases
            // fall back to defaultValue.
            string svalue = ReadSetting(section, name, null);
            if (svalue == null) { return defaultValue; }

            // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -7 "
            // gives -7. Text such as "12abc" or "1.5" fails and yields defaultValue.
            if(int.TryParse(svalue, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) {
                return result;
            }
            return defaultValue;
        }

        public double ReadSetting(string section, string name, double defaultValue)
        {
            double result;


            string svalue = ReadSetting(section, name, null);
            if (svalue == null) { return defaultValue; }

            // NumberStyles.Float allows a sign, a decimal point and an exponent but not group
            // separators, so "2.5e3" gives 2500 while "1,000" yields defaultValue.
            if (double.TryParse(svalue, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return defaultValue;
        }
        public void Load()
        {
            if (string.IsNullOrEmpty(_FileName)) {
                throw new MissingPropertyException("You must set the FilePath property before you try to load the ini file.");
            }

            //check for existence of the file
            if (!System.IO.File.Exists(_FileName)) {
                throw new System.IO.FileNotFoundException(
                    string.Format(CultureInfo.CurrentCulture, "The ini file '{0}' does not exist.", _FileName));
            }

            //read all the lines of the file
            string Text = "";
            bool retry = false;
            int retries = 0;
            // A failed read retries while retries is at most 100, so up to 102 attempts are made,
            // about one second of sleeping, before the last IOException is rethrown.
            do
            {
                try { 
                    if(_Encoding != null) {
                        Text = System.IO.File.ReadAllText(_FileName, _Encoding);
                    } else {
                        Text = System.IO.File.ReadAllText(_FileName);
                    }
                    retry = false;
                } catch (IOException) {
                    if (retries > 100) { throw; }
                    retries++;
                    retry = true;
                    System.Threading.Thread.Sleep(10);
                }
            } while (retry);

            
            int lineNumber = 0;
            // Splits on both CRLF and LF. A trailing newline leaves a final empty string, which is
            // ignored later because its name is empty.
            string[] lines = Text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Entries before the first section header go to the top-level Values.
            ValueDictionary currentValues = _Values;
            
            foreach (string untrimmedLine in lines) {
                lineNumber++;
                // Leading whitespace is removed so the indented lines Save writes read back.
                // Trailing whitespace stays in names and values, e.g. "a = b " gives name "a " and
                // value " b ".
                string line = untrimmedLine.TrimStart();

                //ignore comments
                if (!line.Trim().StartsWith(";", StringComparison.Ordinal)) {
                    string name = null;
                    string value = null;
                    if (line.StartsWith("[", StringComparison.Ordinal)) {
                        //ignore trailing whitespace
                        line = line.Trim();
                         
                        //it's a section name tag
                        if(!line.EndsWith("]", StringComparison.Ordinal)) {
                            throw new FileSyntaxException(string.Format(CultureInfo.CurrentCulture, 
                                "Unfinished section tag in ini file '{0}' line {1}: {2}", _FileName, lineNumber, line));
                        }

                        // Strips the brackets, so "[Net]" gives "Net". "[]" fails the empty check
                        // below, but whitespace inside the brackets is kept as part of the name.
                        name = line.Substring(1, line.Length - 2);

                        if(string.IsNullOrEmpty(name)) {
                            throw new FileSyntaxException(string.Format(CultureInfo.CurrentCulture, 
                                "Section tag is blank in ini file '{0}' line {1}: {2}", _FileName, lineNumber, line));
                        }
                        
                        // A repeated header reopens the existing section, so its entries merge
                        // with the earlier ones.
                        if(_Sections.ContainsKey(name)) {
                            currentValues = _Sections[name];
                        } else {
                            currentValues = new ValueDictionary();
                            _Sections.Add(name, currentValues);
                        }
                    } else {
                        //it's either a name=value or just a name
                        int iEquals = line.IndexOf('=');

                        if (iEquals >= 0) {
                            name = line.Substring(0, iEquals);
                            value = line.Substring(iEquals + 1);
                        } else {
                            name = line;
                        }

                        
                        // Blank lines and lines such as "=x" have an empty name and are skipped. A
                        // repeated name in the same section keeps its last value.
                        if (!string.IsNullOrEmpty(name)) {
                            if (currentValues.ContainsKey(name)) {
                                currentValues[name] = value;
                            } else {
                                currentValues.Add(name, value);
                            }
                        }
                    }
                }
            }
        }

        public void Save()
        {
            if(string.IsNullOrEmpty(_FileName)) 
            {
                throw new MissingPropertyException("You must set the FilePath property before you try to load the ini file.");
            }
            
            string Text = ""; 

            //write out the values not associated with any section
            foreach(KeyValuePair<string, string> value in _Values)
            {
                // string.Format writes a null value as empty, so a bare name saved and reloaded
                // comes back as "name=" with an empty string rather than null.
                Text += string.Format(CultureInfo.CurrentCulture, "{0}={1}" + Environment.NewLine, value.Key, value.Value);
            }

            //write out each section, including it's values
            foreach(KeyValuePair<string, ValueDictionary> section in _Sections)
            {
                // Entries are emitted in dictionary enumeration order under each header, indented
                // two spaces, with a blank line after each section.
                Text += "[" + section.Key + "]" + Environment.NewLine;
                
                foreach(KeyValuePair<string, string> value in section.Value)
                {
                    Text += string.Format(CultureInfo.CurrentCulture, "  {0}={1}" + Environment.NewLine, value.Key, value.Value);
                }
                
                Text += Environment.NewLine;
            }

            //determine the encoding to use;

            Encoding encoding;
            if(_Encoding != null)
            {
                encoding = _Encoding;
            }else {
                encoding = _DefaultEncoding;
            }

            
            //get the preamble and encoded text

            byte[] preamble = encoding.GetPreamble();
            byte[] encodedContent = encoding.GetBytes(Text);
            byte[] encodedPlusPreamble = new byte[preamble.Length + encodedContent.Length];
            System.Buffer.BlockCopy(preamble, 0, encodedPlusPreamble, 0, preamble.Length);
            System.Buffer.BlockCopy(encodedContent, 0, encodedPlusPreamble, preamble.Length, encodedContent.Length);


            // The same retry scheme as Load, up to 102 attempts 10 ms apart. Each attempt
            // overwrites the whole file.
            bool retry = false;
            int retries = 0;
            do
            {
                try {
                    File.WriteAllBytes(_FileName, encodedPlusPreamble);
                    retry = false;
                } catch (System.IO.IOException) {
                    if (retries > 100) { throw; }
                    retries++;
                    retry = true;
                    System.Threading.Thread.Sleep(10);
                }
            } while (retry);
        }

        /// <summary>
        /// Clears all loaded values and sections.
        /// </summary>
        public void Clear()
        {
            // Because Load merges into existing data, calling this first makes a Load reflect only
            // the file's contents.
            _Values.Clear();
            _Sections.Clear();
        }
    }
}
