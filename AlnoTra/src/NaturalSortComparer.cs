/*
 * Compares strings naturally: each string, with spaces removed, is split into digit and non-digit
 * runs and cached by string, and the runs are compared in turn, numerically where both parse as
 * Int32.
 */
using System;
using System.Collections.Generic;

public class NaturalSortComparer<T> : IComparer<string>, IDisposable {
    private bool inAscendingOrder_;
    private Dictionary<string, string[]> table_ = new Dictionary<string, string[]>();
    public NaturalSortComparer(bool inAscendingOrder = true) {
        inAscendingOrder_ = inAscendingOrder;
    }
    int IComparer<string>.Compare(string x, string y) {
        if (x == y)
            return 0;
        string[] left;
        if (!table_.TryGetValue(x, out left)) {
            // The capture group keeps the digit runs in the result, e.g. "file10" gives ["file",
            // "10", ""].
            left = System.Text.RegularExpressions.Regex.Split(x.Replace(" ", ""), "([0-9]+)");
            table_.Add(x, left);
        }
        string[] right;
        if (!table_.TryGetValue(y, out right)) {
            right = System.Text.RegularExpressions.Regex.Split(y.Replace(" ", ""), "([0-9]+)");
            table_.Add(y, right);
        }
        int returnVal = 0;
		for (int i = 0; i < left.Length && i < right.Length; ++i) {
			if (left[i] != right[i]) {
                returnVal = NaturalCompare(left[i], right[i]);
                return inAscendingOrder_ ? returnVal : -returnVal;
            }
		}
		// When one split is a prefix of the other, the one with more parts sorts first in
		// ascending order.
		if (right.Length > left.Length) {
            returnVal = 1;
        }
		else if (left.Length > right.Length) {
            returnVal = -1;
        }
		else {
            returnVal = 0;
        }
        return inAscendingOrder_ ? returnVal : -returnVal;
    }
    private static int NaturalCompare(string left, string right) {
        int ileft, iright;
        // Numbers too large for Int32 fall back to culture-sensitive string comparison.
        if (!Int32.TryParse(left, out ileft))
            return left.CompareTo(right);

        if (!Int32.TryParse(right, out iright))
            return left.CompareTo(right);

        return ileft.CompareTo(iright);
    }
    /// <summary>
    /// Clears the cache; the comparer can't be used afterwards because table_ is null.
    /// </summary>
    public void Dispose() {
        table_.Clear();
        table_ = null;
    }
}
