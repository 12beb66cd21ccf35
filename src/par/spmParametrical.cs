/*
 * Evaluates the formulas of a translated model and stores each result as text in ZPAR, walking the
 * object tree depth first from a given object. Each object's parameters are computed in OPAR order
 * before its subobjects, so a subobject's link can read the parent's freshly computed values. Each
 * formula is split into tokens by one regex and read by a small recursive-descent parser. The
 * parser methods share the token list, position and context object held in fields, so one instance
 * evaluates one expression at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using obdera.spm.db;
using obdera.spm.trn;

namespace obdera.spm.par
{
    /// <summary>
    /// Параметрический расчет: значения параметров объекта и его подобъектов (ZPAR)
    /// </summary>
    public class spmParametrical
    {
        /// <summary>
        /// Group 1 is a number's mantissa and group 2 its exponent, group 3 an identifier, and
        /// group 4 any other single non-space character, used for operators and brackets. Leading
        /// spaces are part of each match.
        /// </summary>
        private static Regex _tokenRegex = new Regex(@"\s*(?:(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?|(" + spmTranslator.IdentPattern + @")|(\S))");

        private bool debugEnable = false;
        private spmDB db = null;
        private int context = 0;
        private List<Match> tokens = null;
        private int pos = 0;

        public spmParametrical(bool debug)
        {
            debugEnable = debug;
        }

        public void Perform(spmDB db, int obj)
        {
            this.db = db;
            Perform(obj, 0);
        }

        private void Perform(int obj, int parent)
        {
            foreach (int par in spmDBManager.GetIntArrayValue(db, "OPAR", obj))
            {
                // Only subobjects use links; for the top object parent is 0 and svZPAR is ignored.
                string link = parent > 0 ? spmDBManager.GetStringValue(db, "svZPAR", par) : string.Empty;
                string parName = spmDBManager.GetStringValue(db, "NAME", obj) + "." + spmDBManager.GetStringValue(db, "IDEN", par);
                string value = string.Empty;
                try
                {
                    // A non-empty link replaces the parameter's own formula and is evaluated in
                    // the parent's context, so W in a link names the parent's W. The result is
                    // written with invariant culture, such as 2.5, matching the invariant parse
                    // that reads it back.
                    value = Compute(link != string.Empty ? link : spmDBManager.GetStringValue(db, "FOR", par), link != string.Empty ? parent : obj).ToString(CultureInfo.InvariantCulture);
                    if (debugEnable)
                    {
                        Console.WriteLine(parName + " = " + value);
                    }
                }
                catch (FormatException ex)
                {
                    Console.WriteLine("Ошибка: " + parName + ": " + ex.Message);
                }
                // After a failed evaluation the empty string is stored, so any later formula
                // referring to this parameter fails with a no-value error.
                spmDBManager.SetStringValue(db, "ZPAR", par, value);
            }
            foreach (int sub in spmDBManager.GetIntArrayValue(db, "SPEC", obj))
            {
                Perform(sub, obj);
            }
        }

        /// <summary>
        /// Вычисление выражения с параметрами объекта obj
        /// </summary>
        private double Compute(string expr, int obj)
        {
            context = obj;
            tokens = new List<Match>();
            pos = 0;
            for (Match m = _tokenRegex.Match(expr); m.Success; m = m.NextMatch())
            {
                tokens.Add(m);
            }
            double res = ParseSum();
            // Leftover tokens after a complete sum mean the text is not one expression: "2 3"
            // parses 2 and stops at 3.
            if (pos < tokens.Count)
            {
                throw new FormatException("лишний символ '" + tokens[pos].Value.Trim() + "'");
            }
            return res;
        }

        private bool Accept(string op)
        {
            // Only group 4 is compared, so numbers and identifiers never match an operator.
            if (pos < tokens.Count && tokens[pos].Groups[4].Value == op)
            {
                pos++;
                return true;
            }
            return false;
        }

        private double ParseSum()
        {
            double res = ParseProduct();
            while (true)
            {
                if (Accept("+")) res += ParseProduct();
                else if (Accept("-")) res -= ParseProduct();
                else return res;
            }
        }

        private double ParseProduct()
        {
            double res = ParseUnary();
            while (true)
            {
                if (Accept("*")) res *= ParseUnary();
                else if (Accept("/")) res /= ParseUnary();
                else return res;
            }
        }

        private double ParseUnary()
        {
            if (Accept("-"))
            {
                return -ParseUnary();
            }
            double res = ParsePrimary();
            // Exponent binds tighter than unary minus and is right associative: -2^2 is -(2^2) =
            // -4, and 2^3^2 is 2^9 = 512.
            return Accept("^") ? Math.Pow(res, ParseUnary()) : res;
        }

        private double ParsePrimary()
        {
            if (pos >= tokens.Count)
            {
                throw new FormatException("неожиданный конец выражения");
            }
            if (Accept("("))
            {
                double res = ParseSum();
                if (!Accept(")"))
                {
                    throw new FormatException("нет закрывающей скобки");
                }
                return res;
            }
            Match token = tokens[pos++];
            if (token.Groups[1].Success)
            {
                return double.Parse(token.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (token.Groups[3].Success)
            {
                string iden = token.Groups[3].Value;
                int par = spmTranslator.FindParameter(db, context, iden);
                if (par == 0)
                {
                    throw new FormatException("неизвестный идентификатор " + iden);
                }
                double value;
                // A parameter referenced before its own OPAR position succeeds only if its ZPAR
                // already holds a number, such as a numeric literal stored by the translator.
                if (!double.TryParse(spmDBManager.GetStringValue(db, "ZPAR", par), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    throw new FormatException("у параметра " + iden + " нет значения");
                }
                return value;
            }
            throw new FormatException("неожиданный символ '" + token.Value.Trim() + "'");
        }
    }
}
