/*
 * Builds delimited text one entry at a time in a StringBuilder, with a configurable field
 * separator, quoting string and key-value separator. Every entry is wrapped in the quoting string
 * and followed by its separator, so a row ends with a separator before its line break. Floats,
 * doubles and DateTimes are formatted with the invariant culture. Optional replacements strip
 * separator or quoting strings out of the data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Aldatro.Common.Csv
{
    public class CsvBuilder
    {
        private readonly StringBuilder builder = new StringBuilder();

        /// <summary>
        /// The defaults give comma-separated, unquoted fields, a colon between key and value, and
        /// no replacements.
        /// </summary>
        public CsvBuilder(string separatorCharacter = ",", string separatorCharacterReplacement = "", bool replaceSeparatorCharacter = false, string quotingCharacter = "", string quotingCharacterReplacement = "", bool replaceQuotingCharacter = false, string kvpSeparatorCharacter = ":", string kvpSeparatorCharacterReplacement = "", bool replaceKvpSeparatorCharacter = false)
        {
            SeparatorCharacter = separatorCharacter;
            SeparatorCharacterReplacement = separatorCharacterReplacement;
            ReplaceSeparatorCharacter = replaceSeparatorCharacter;
            QuotingCharacter = quotingCharacter;
            QuotingCharacterReplacement = quotingCharacterReplacement;
            ReplaceQuotingCharacter = replaceQuotingCharacter;
            KvpSeparator = kvpSeparatorCharacter;
            KvpSeparatorReplacement = kvpSeparatorCharacterReplacement;
            ReplaceKvpSeparatorCharacter = replaceKvpSeparatorCharacter;
        }

        public bool IncludeMsInTime { get; set; }

        public string SeparatorCharacter { get; set; }

        public string SeparatorCharacterReplacement { get; set; }

        public bool ReplaceSeparatorCharacter { get; set; }

        public string QuotingCharacter { get; set; }

        public string QuotingCharacterReplacement { get; set; }

        public bool ReplaceQuotingCharacter { get; set; }

        public string KvpSeparator { get; set; }

        public string KvpSeparatorReplacement { get; set; }

        public bool ReplaceKvpSeparatorCharacter { get; set; }

        public CsvBuilder AddValue(object value)
        {
            // Null, and anything whose ToString returns null, becomes an empty string; with the
            // defaults, AddValue(1.5) appends 1.5 followed by a comma.
            var formatted = FormatValue(value)?.ToString() ?? string.Empty;

            if (ReplaceSeparatorCharacter)
            {
                // With a semicolon as the replacement, the text a,b is written as a;b, so it
                // cannot split the field.
                formatted = formatted.Replace(SeparatorCharacter, SeparatorCharacterReplacement);
            }

            if (ReplaceQuotingCharacter)
            {
                formatted = formatted.Replace(QuotingCharacter, QuotingCharacterReplacement);
            }

            AddEntry(formatted, SeparatorCharacter);

            return this;
        }

        /// <summary>
        /// Writes key and value as two entries: the key followed by KvpSeparator, then the value
        /// followed by SeparatorCharacter; with the defaults, AddKeyValuePair("x", 2) appends x:2,.
        /// </summary>
        public CsvBuilder AddKeyValuePair(string key, object value)
        {
            var formattedKey = FormatValue(key)?.ToString() ?? string.Empty;

            // Keys are cleaned of the key-value separator, not of the field separator.
            if (ReplaceKvpSeparatorCharacter)
            {
                formattedKey = formattedKey.Replace(KvpSeparator, KvpSeparatorReplacement);
            }

            if (ReplaceQuotingCharacter)
            {
                formattedKey = formattedKey.Replace(QuotingCharacter, QuotingCharacterReplacement);
            }

            AddEntry(formattedKey, KvpSeparator);

            var formattedValue = FormatValue(value)?.ToString() ?? string.Empty;

            if (ReplaceSeparatorCharacter)
            {
                formattedValue = formattedValue.Replace(SeparatorCharacter, SeparatorCharacterReplacement);
            }

            if (ReplaceQuotingCharacter)
            {
                formattedValue = formattedValue.Replace(QuotingCharacter, QuotingCharacterReplacement);
            }

            AddEntry(formattedValue, SeparatorCharacter);

            return this;
        }

        public CsvBuilder NewLine()
        {
            builder.AppendLine();

            return this;
        }

        public string Build()
        {
            return builder.ToString();
        }

        public CsvBuilder AddRow(params object[] values)
        {
            foreach (var value in values)
            {
                AddValue(value);
            }

            // Adds the line break only once something has been written, so an empty row on a fresh
            // builder leaves it empty, while an empty row after earlier content still adds a line
            // break.
            if (builder.Length > 0)
            {
                NewLine();
            }

            return this;
        }

        public CsvBuilder AddRow(IEnumerable<object> values)
        {
            foreach (var value in values)
            {
                AddValue(value);
            }

            if (builder.Length > 0)
            {
                NewLine();
            }

            return this;
        }

        /// <summary>
        /// With a double quote as the quoting string and the comma separator, the value a is
        /// appended as "a",.
        /// </summary>
        private void AddEntry(string value, string separator)
        {
            builder.Append(QuotingCharacter);
            builder.Append(value);
            builder.Append(QuotingCharacter);
            builder.Append(separator);
        }

        /// <summary>
        /// Float and double use the invariant culture, so the decimal point is a dot and never a
        /// comma; other types, decimals and integers included, are returned as is and later
        /// converted by ToString under the current culture.
        /// </summary>
        private object FormatValue(object value)
        {
            switch (value)
            {
                case float floatValue:
                    return floatValue.ToString(CultureInfo.InvariantCulture);

                case double doubleValue:
                    return doubleValue.ToString(CultureInfo.InvariantCulture);

                case DateTime dateTimeValue:
                    var format = "yyyy-MM-dd HH:mm:ss";

                    if (IncludeMsInTime)
                    {
                        format += ".fff";
                    }

                    return dateTimeValue.ToString(format, CultureInfo.InvariantCulture);
            }

            return value;
        }
    }
}
