using System.Text;
using LORRIVEX.EcoLockConfigurator.Persistence.CustomAttributes;

namespace LORRIVEX.EcoLockConfigurator.Persistence;
public static class CSVFileWriter
{
    public static string CSVFILTER = "CSV (*.csv)|*.csv";

    /// <summary>
    /// writes all member variables with attribute <see cref="CSVHeaderAttribute"/> to a csv file
    /// </summary>
    /// <typeparam name="T">type of the written elements</typeparam>
    /// <param name="outputFile">path to the csv file, will be completely overridden </param>
    /// <param name="list">the values to write to the csv file</param>
    public async static Task WriteCSV<T>(string outputFile, ICollection<T> list)
    {
        // maybe create dir
        string outputdir = Path.GetDirectoryName(outputFile);
        if(!Directory.Exists(outputdir))
        {
            Directory.CreateDirectory(outputdir);
        }
        await File.WriteAllTextAsync(outputFile, GetCSVString(list)).ConfigureAwait(false);
    }

    /// <summary>
    /// writes csv string to a csv file
    /// </summary>
    /// <param name="outputFile">path to the csv file, will be completely overridden </param>
    /// <param name="csvString">the csv string which is written in the file</param>
    public async static Task WriteCSVString(string outputFile, string csvString)
    {
        // maybe create dir
        string outputdir = Path.GetDirectoryName(outputFile);
        if (!Directory.Exists(outputdir))
        {
            Directory.CreateDirectory(outputdir);
        }
        await File.WriteAllTextAsync(outputFile, csvString).ConfigureAwait(false);
    }

    public static string GetBasicDataToString<T>(ICollection<T> list)
    {
        return list.GetType().Name;
    }

    /// <summary>
    /// creates a csv string with all member variables with attribute <see cref="CSVHeaderAttribute"/> as passed in <paramref name="list"/>
    /// </summary>
    /// <typeparam name="T">type of the written elements</typeparam>
    /// <param name="list">the values to write to the csv file</param>
    public static string GetCSVString<T>(ICollection<T> list, bool includeNumber = false, bool autoModeHistory = false)
    {

        // Output layout: optional basic-data header and value rows, then a column header row, then
        // one row per element, each ending in CRLF.
        StringBuilder builder = new StringBuilder();

        var firstObject = list.FirstOrDefault();
        // Columns come from the first element's runtime type; an empty list leaves memberList null
        // and the loops over it throw.
        var memberList = firstObject?.GetType().GetProperties();

        // When this flag is set, the basic-data header and values are skipped and only the table
        // is written.
        if(!autoModeHistory)
        {
            // basic data header titles
            foreach (var element in memberList)
            {
                // Properties without CSVHeaderAttribute are skipped.
                var attributeAvailable = new List<object>(element.GetCustomAttributes(true)).FirstOrDefault(o => o is CSVHeaderAttribute);
                if (attributeAvailable != null && ((CSVHeaderAttribute)attributeAvailable).BasicData)
                {
                    builder.Append(((CSVHeaderAttribute)attributeAvailable).Name);
                    builder.Append(";");
                }
                else if (attributeAvailable != null && ((CSVHeaderAttribute)attributeAvailable).BasicData)
                {
                    builder.Append(element.Name);
                }


            }
            // One header row lists the names of the basic-data properties.
            builder.Append("\r\n");
            // basic data values of the first element
            int i = 0;

            foreach (var dataElement in list)
            {
                // Basic-data values are taken from the first element only and are followed by an
                // empty line.
                if (i < 1)
                {
                    foreach (var property in dataElement.GetType().GetProperties())
                    {
                        CSVHeaderAttribute csvAttribute = (CSVHeaderAttribute)new List<object>(property.GetCustomAttributes(true)).FirstOrDefault(o => o is CSVHeaderAttribute);
                        if (csvAttribute != null && csvAttribute.BasicData)
                        {
                            object value = property.GetValue(dataElement);
                            if (value != null)
                            {
                                if (new List<object>(property.GetCustomAttributes(true)).FirstOrDefault(o => o is CSVTypeConverterAttribute) is CSVTypeConverterAttribute typeConverter)
                                {
                                    builder.Append(typeConverter.Convert(value));
                                }
                                else
                                {
                                    builder.Append(value.ToString());
                                }
                            }
                            else
                            {
                                builder.Append("unknown");
                            }
                            builder.Append(";");
                        }
    }

                    builder.Append("\r\n");
                    builder.Append("\r\n");
                }
                i++;
            }
}
        // The Number column heads a 1-based running counter, so three elements give 1, 2 and 3.
        if (includeNumber)
        {
            builder.Append("Number;");
        }
        foreach (var element in memberList)
        {
            var attributeAvailable = new List<object>(element.GetCustomAttributes(true)).FirstOrDefault(o => o is CSVHeaderAttribute);
            if (attributeAvailable != null && !((CSVHeaderAttribute)attributeAvailable).BasicData)
            {
                builder.Append(((CSVHeaderAttribute)attributeAvailable).Name);
                builder.Append(";");
            }
            else if (attributeAvailable != null && !((CSVHeaderAttribute)attributeAvailable).BasicData)
            {
                builder.Append(element.Name);
            }
        }
        builder.Append("\r\n");

        // data rows
        int histoCounter = 1;
        foreach (var dataElement in list)
        {
            if (includeNumber)
            {
                builder.Append(histoCounter++).Append(";");
            }

            // Values follow property declaration order, the same order used for the header row, so
            // columns line up only when every element has the first element's type.
            foreach (var property in dataElement.GetType().GetProperties())
            {
                var value = property.GetValue(dataElement);
                var typeConverter = new List<object>(property.GetCustomAttributes(true)).FirstOrDefault(o => o is CSVTypeConverterAttribute) as CSVTypeConverterAttribute;
                var csvAttribute = new List<object>(property.GetCustomAttributes(true)).FirstOrDefault(o => o is CSVHeaderAttribute) as CSVHeaderAttribute;
                if (csvAttribute != null && !csvAttribute.BasicData)
                {
                    if (value != null)
                    {
                        if (typeConverter != null && !csvAttribute.BasicData)
                        {
                            builder.Append(typeConverter.Convert(value));
                        }
                        else if (!csvAttribute.BasicData)
                        {
                            builder.Append(value.ToString());
                        }
                        builder.Append(";");
                    }
                    else
                    {
                        // Null values are written as "unknown" so the column count stays the same.
                        builder.Append("unknown");
                        builder.Append(";");
                    }
                }
            }
                builder.Append("\r\n");

        }
        
        return builder.ToString();
    }

    /// <summary>
    /// creates a csv line from the passed <paramref name="values"/>
    /// </summary>
    /// <param name="values">the values to write to the csv line</param>
    public static string GetCSVStringFromValues(ICollection<string> values)
    {

        StringBuilder builder = new StringBuilder();

        bool operatingMode = false;

        foreach (var value in values)
        {
            // The value after an "Operating Mode" entry is written as the parsed mode name.
            if(operatingMode == true)
            {
                // Throws if the value after the label is not an integer.
                var opMode = Int32.Parse(value);
                builder.Append(OperationModeParser.ParseMode(opMode)).Append(";");
                operatingMode = false;
                continue;
            }

            if (value != null)
            {
                if(value == "Operating Mode")
                {
                    operatingMode = true;
                    builder.Append(value.ToString());
                }
                else
                {
                    builder.Append(value.ToString());
                }
                
            }
            else
            {
                builder.Append("unknown");
            }
            builder.Append(";");
        }
        builder.Append("\r\n");



        return builder.ToString();
    }
}
