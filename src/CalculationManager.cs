/*
 * Evaluates a formula of numbers with + - * /, parentheses and unary minus, as AbilityManager
 * leaves it once its {...} values are put in. Numbers are read with StringExtension.ToDouble and
 * the result is written with DoubleExtension.ToStringWithDigit, so whole numbers come back plain.
 * A formula it cannot read throws.
 */
public static class CalculationManager
{
    /// <summary>
    /// Recursive descent: Expression calls Term and Term calls Factor, all moving one shared
    /// position past what they read.
    /// </summary>
    public static string Calculation(string formula)
    {
        int position = 0;
        double value = Expression(formula, ref position);
        // Trailing spaces are skipped first, so only unread text, such as the ")" left in "1+2)",
        // makes the formula unreadable.
        SkipSpace(formula, ref position);
        if (position != formula.Length)
            throw new System.ArgumentException($"<{formula}>を計算できません");
        return value.ToStringWithDigit(10);
    }

    //足し算・引き算
    static double Expression(string formula, ref int position)
    {
        double value = Term(formula, ref position);
        // The loop folds to the left, so "8-3-2" is (8-3)-2 = 3; Term runs first, so * and / bind
        // before + and -.
        while (Next(formula, ref position, '+', '-', out char op))
        {
            double right = Term(formula, ref position);
            value = op == '+' ? value + right : value - right;
        }
        return value;
    }

    //掛け算・割り算
    static double Term(string formula, ref int position)
    {
        double value = Factor(formula, ref position);
        while (Next(formula, ref position, '*', '/', out char op))
        {
            double right = Factor(formula, ref position);
            // Division is on doubles, so dividing by zero yields infinity or NaN instead of
            // throwing.
            value = op == '*' ? value * right : value / right;
        }
        return value;
    }

    //数値・括弧・単項マイナス
    static double Factor(string formula, ref int position)
    {
        // Signs recurse, so "--2" gives 2 and "-2*3" gives (-2)*3 = -6; a leading + changes
        // nothing.
        if (Next(formula, ref position, '-', '+', out char sign))
            return sign == '-' ? -Factor(formula, ref position) : Factor(formula, ref position);
        // Passing '(' as both characters makes Next match that one character only.
        if (Next(formula, ref position, '(', '(', out _))
        {
            double value = Expression(formula, ref position);
            if (!Next(formula, ref position, ')', ')', out _))
                throw new System.ArgumentException($"<{formula}>の括弧が閉じていません");
            return value;
        }
        int start = position;
        while (position < formula.Length && (char.IsDigit(formula[position]) || formula[position] == '.'))
            position++;
        return formula.Substring(start, position - start).ToDouble();
    }

    static bool Next(string formula, ref int position, char a, char b, out char found)
    {
        SkipSpace(formula, ref position);
        // Past the end, found is '\0', which no caller asks for, so the end reads as no match.
        found = position < formula.Length ? formula[position] : '\0';
        if (found != a && found != b) return false;
        position++;
        return true;
    }

    static void SkipSpace(string formula, ref int position)
    {
        while (position < formula.Length && char.IsWhiteSpace(formula[position])) position++;
    }
}
