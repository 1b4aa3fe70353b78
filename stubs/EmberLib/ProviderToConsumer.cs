// Stand-in (replacement) for the outside Ember+ library: turns a provider's value into the one
// to display, by the parameter's formula (an arithmetic expression over $, the value) or else
// its factor (the value divided by it).
using System;
using System.Globalization;

namespace EmberLib.Glow.PowerPack.ValueConversion
{
    public static class ProviderToConsumer
    {
        /// <summary>
        /// Converts a value for display. A formula goes first, else a factor other than 0 or 1;
        /// with neither, or for a value that is not a number, the value is returned as it is.
        /// Minimum and maximum take no part in the conversion. An invalid formula is reported
        /// through log and leaves the value unchanged.
        /// </summary>
        public static GlowValue Convert(GlowValue value, int? factor, int? maximum, string formula, int? minimum, Action<string> log)
        {
            double number;
            if (value == null || !TryGetNumber(value, out number))
                return value;

            double result;
            return TryConvert(number, formula, factor, log, out result) ? new GlowValue(result) : value;
        }

        /// <summary>
        /// Converts a minimum or maximum for display, as the value overload does.
        /// </summary>
        public static GlowMinMax Convert(GlowMinMax value, string formula, int? factor, Action<string> log)
        {
            double number;
            if (value == null || !TryGetNumber(value, out number))
                return value;

            double result;
            return TryConvert(number, formula, factor, log, out result) ? new GlowMinMax(result) : value;
        }

        static bool TryGetNumber(GlowValue value, out double number)
        {
            number = value.Type == GlowValueType.Integer ? value.Integer : value.Real;
            return value.Type == GlowValueType.Integer || value.Type == GlowValueType.Real;
        }

        static bool TryConvert(double value, string formula, int? factor, Action<string> log, out double result)
        {
            result = value;
            if (!string.IsNullOrWhiteSpace(formula))
            {
                try
                {
                    result = new FormulaParser(formula, value).Evaluate();
                    return true;
                }
                catch (FormatException ex)
                {
                    if (log != null)
                        log(string.Format("Invalid formula '{0}': {1}", formula, ex.Message));
                    return false;
                }
            }

            if (factor.HasValue && factor.Value != 0 && factor.Value != 1)
            {
                result = value / factor.Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recursive descent over + - * / % ^, parentheses, numbers and $.
        /// </summary>
        class FormulaParser
        {
            readonly string _text;
            readonly double _value;
            int _position;

            public FormulaParser(string text, double value)
            {
                _text = text;
                _value = value;
            }

            public double Evaluate()
            {
                var result = ParseSum();
                SkipSpaces();
                if (_position < _text.Length)
                    throw new FormatException(string.Format("unexpected '{0}' at {1}", _text[_position], _position));
                return result;
            }

            double ParseSum()
            {
                var result = ParseProduct();
                while (true)
                {
                    if (Take('+'))
                        result += ParseProduct();
                    else if (Take('-'))
                        result -= ParseProduct();
                    else
                        return result;
                }
            }

            double ParseProduct()
            {
                var result = ParsePower();
                while (true)
                {
                    if (Take('*'))
                        result *= ParsePower();
                    else if (Take('/'))
                        result /= ParsePower();
                    else if (Take('%'))
                        result %= ParsePower();
                    else
                        return result;
                }
            }

            double ParsePower()
            {
                var result = ParseUnary();
                return Take('^') ? Math.Pow(result, ParsePower()) : result;
            }

            double ParseUnary()
            {
                if (Take('-'))
                    return -ParseUnary();
                if (Take('+'))
                    return ParseUnary();
                if (Take('('))
                {
                    var result = ParseSum();
                    if (!Take(')'))
                        throw new FormatException("missing ')'");
                    return result;
                }
                if (Take('$'))
                    return _value;

                SkipSpaces();
                var start = _position;
                while (_position < _text.Length && (char.IsDigit(_text[_position]) || _text[_position] == '.'))
                    _position++;
                if (_position < _text.Length && (_text[_position] == 'e' || _text[_position] == 'E'))
                {
                    _position++;
                    if (_position < _text.Length && (_text[_position] == '+' || _text[_position] == '-'))
                        _position++;
                    while (_position < _text.Length && char.IsDigit(_text[_position]))
                        _position++;
                }

                double number;
                if (!double.TryParse(_text.Substring(start, _position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    throw new FormatException(start < _text.Length ? string.Format("unexpected '{0}' at {1}", _text[start], start) : "unexpected end");
                return number;
            }

            bool Take(char c)
            {
                SkipSpaces();
                if (_position < _text.Length && _text[_position] == c)
                {
                    _position++;
                    return true;
                }
                return false;
            }

            void SkipSpaces()
            {
                while (_position < _text.Length && char.IsWhiteSpace(_text[_position]))
                    _position++;
            }
        }
    }
}
