using System;

namespace GalroRa.WinMLib.Comparers
{
    /// <summary>
    /// Natural-order comparison: digit runs compare by value, so "a2" sorts before "a10". Compare
    /// fits Comparison&lt;string&gt; and can be passed to List.Sort.
    /// </summary>
    public class StringLogicalComparer
    {
        //------------------------------------------------------------
        public static int Compare(string s1, string s2)
        {
            //Тож случай, когда проверять нечего
            if (s1 == null && s2 == null)
                return 0;

            //Если NULL - пустая ссылка, то это значит, что s1 < s2
            if (s1 == null)
                return -1;

            //Если s2 - пустая ссылка, то нормальная строка s1 больше
            if (s2 == null)
                return 1;

            // Если обе строки пустые
            if (s1.Equals(string.Empty) && s2.Equals(string.Empty))
                return 0;

            //Если первая строка пустая - значит она меньше второй
            if (s1.Equals(string.Empty))
                return -1;

            //Далее если вторая строка пустая, тогда она должна быть меньше первой
            if (s2.Equals(string.Empty))
                return 1;

            // A string starting with a character that is neither letter nor digit, such as a space
            // or punctuation, sorts before one starting with a letter or digit.
            bool check_s1 = Char.IsLetterOrDigit(s1, 0);
            bool check_s2 = Char.IsLetterOrDigit(s2, 0);
            //Если первый символ с букво или цифра, а второй начинается с пробела
            //тогда вторая строка меньше первой
            if ((check_s1) && (!check_s2)) return 1;
            //Все тоже, только наоборот
            if ((!check_s1) && (check_s2)) return -1;

            //Индексы текущих позиций в обоих строках
            int idx1 = 0;
            int idx2 = 0;

            //Результат сравнения
            int result = 0;

            //Сравниваем пока не конец одной из строк
            do
            {
                // Each pass consumes one character, or a whole digit run via CompareNum.
                bool n1 = Char.IsDigit(s1, idx1);
                bool n2 = Char.IsDigit(s2, idx2);

                if (!n1 && !n2)
                {
                    //Если в обоих строках не цифры, проверяем буквы
                    bool l1 = Char.IsLetter(s1, idx1);
                    bool l2 = Char.IsLetter(s2, idx2);

                    // Если оба символа буквы, то сравниваем их без учета регистра
                    // буква с пробелом и пробелы между собой тоде сравниваются
                    if (((l1) && (l2)) || ((!l1) && (!l2)))
                    {
                        if ((l1) && (l2))
                            result = Char.ToLower(s1[idx1]).CompareTo(Char.ToLower(s2[idx2]));
                        else
                            result = s1[idx1].CompareTo(s2[idx2]);

                        if (result != 0)
                            return result;
                    }
                    else
                    {
                        //Первый символ пробел а второй буква, тогда вторая строка больше
                        if ((!l1) && (l2)) return -1;
                        //Все тоже самое, только наоборот
                        if ((l1) && (!l2)) return 1;
                    }

                }
                else if ((n1) && (n2))
                {

                    //Если оба символа содержат цифры, начинаем сравнение наборов цифр, которые могут идти
                    //после этих символов. Эта процедура может изменить индексы в строках
                    result = CompareNum(s1, ref idx1, s2, ref idx2);
                    if (result != 0)
                        return result;
                }
                else
                {
                    //Если какая-то строка содержит цифру, а в другой идет сравнение с буквой,
                    //тогда строка с цифрами идет первой
                    if (n1) return -1;
                    if (n2) return 1;
                }

                idx1++;
                idx2++;

                //Если обе строки кончились одновременно, тогда они равны
                if ((idx1 >= s1.Length && idx2 >= s2.Length)) return 0;

                //Если кончилась первая строка, тогда она строго меньше
                if (idx1 >= s1.Length) return -1;
            }
            //Пока не кончится вторая строка и строки считаются равными 
            while (idx2 < s2.Length);

            //Кончилась вторая строка, тогда она строго меньше
            return 1;
        }
        /// <summary>
        /// Compares two digit runs by value: leading zeros are skipped, fewer significant digits is
        /// smaller, then digits compare pairwise.
        /// </summary>
        private static int CompareNum(string s1, ref int i1, string s2, ref int i2)
        {
            //Начальные индексы для поиска данных в строках
            int nzStart1 = i1;
            int nzStart2 = i2;

            //Конечные индексы данных в строках
            int end1 = i1;
            int end2 = i2;

            //Ищем в первой строке
            ScanNumEnd(s1, i1, ref end1, ref nzStart1);

            //Ищем во второй строке
            ScanNumEnd(s2, i2, ref end2, ref nzStart2);

            int result;

            //Получаем новое значения позиций в строках, откуда начинается поиск
            int c1 = i1, c2 = i2;

            //Получаем новые значения позиция, где далее идет поиск
            //так как найденные позиции теперь дольше из-за того, что функция сдвигает эти
            //позиции дальше
            i1 = end1 - 1;
            // Indices end on the last digit so the caller's increment lands on the first character
            // after the number.
            i2 = end2 - 1;

            //Находим длину найденного числа в обоих строках
            int nzLength1 = end1 - nzStart1;
            int nzLength2 = end2 - nzStart2;

            //Строки для сравнения цифр представляют собой цифровые строки, поэтому
            //строка с более короткой суммой чисел (без нулей) является меньшей 
            if (nzLength1 < nzLength2) return -1;
            // A run of only zeros has length zero here, so "0" and "000" reach the leading-zero
            // tie-break.
            if (nzLength1 > nzLength2) return 1;

            //Сравниваем индексы для поиска с указанием, с какой позиции начинать поиск и каой конец
            for (int j1 = nzStart1, j2 = nzStart2; j1 <= i1; j1++, j2++)
            {
                result = s1[j1].CompareTo(s2[j2]);
                if (result != 0) return result;
            }

            // Длина строк с нулями
            int fullLength1 = end1 - c1;
            int fullLength2 = end2 - c2;

            // Same value: "007" (full length 3) against "7" (1) returns -1, so the zero-padded run
            // comes first.
            if (fullLength1 == fullLength2) return 0;
            if (fullLength1 > fullLength2) return -1;
            return 1;
        }
        /// <summary>
        /// Sets end one past the last digit and nzStart on the first non-zero digit, or on end when
        /// every digit is zero.
        /// </summary>
        private static void ScanNumEnd(string s, int start, ref int end, ref int nzStart)
        {
            nzStart = start;
            end = start;

            bool countZeros = true;

            //Пока не кончились цифры в текущей строке
            while (Char.IsDigit(s, end))
            {
                //Если встретился 0, продолжаем искать
                if (countZeros && s[end].Equals('0'))
                    nzStart++;
                else
                    countZeros = false;

                // The break is needed because Char.IsDigit(s, end) throws once end equals
                // s.Length.
                end++;

                //Если конец, выходим
                if (end >= s.Length)
                    break;
            }
        }
    }
}
