/*
 * Turns a DocStatus into a Chinese label for bindings. Any other enum value, null or non-DocStatus
 * input gets the same label as the default case.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Torlavex.AI.RAG.Entities;

namespace DeepSeekDeploy.Controls.Additive
{
    public class StatusToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DocStatus status )
            {
                switch (status)
                {
                    case DocStatus.NoConvert:
                        return "未转换";
                    case DocStatus.Converting:
                        return "转换中";
                    case DocStatus.ConvertSucceed:
                        return "已转换";
                    default:
                        return "待转换";
                }
            }
            return "待转换";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws, so a TwoWay binding that pushes a value back through this converter fails.
            throw new NotImplementedException();
        }
    }
}
