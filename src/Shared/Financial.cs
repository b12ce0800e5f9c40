/*
 * XIRRValue is an immutable dated amount, XIRRValues a plain list of them, and Financial.XIRR
 * solves for the rate at which their discounted sum is zero. A root exists only if the amounts
 * have both signs, such as money paid out negative and value received positive.
 */
using System;
using System.Collections.Generic;

namespace Bralerio.Shared
{
    public class XIRRValue
    {
        public XIRRValue(DateTime date, double amount)
        {
            Date = date;
            Amount = amount;
        }

        public DateTime Date { get; private set; }
        public double Amount { get; private set; }
    }

    public class XIRRValues : List<XIRRValue>
    {
    }

    public class Financial
    {
        /// <summary>
        /// The annual rate, as a fraction, at which the present value of the dated flows is zero,
        /// found by Newton's method on sum(amount / (1 + r)^(days / 365)).
        /// </summary>
        public double XIRR(XIRRValues values)
        {
            // values[0] throws on an empty list. The earliest date, not the first entry, is the
            // base, so the list need not be sorted.
            DateTime first = values[0].Date;
            foreach (XIRRValue value in values)
            {
                if (value.Date < first)
                    first = value.Date;
            }
            double rate = 0.1;
            // Starts at 10% and takes at most 100 Newton steps; a rate that never settles is
            // returned as it stands. Example: -1000 on 1 Jan 2021 and +1100 on 1 Jan 2022 (365
            // days, years = 1) give -1000 + 1100/1.1 = 0 at the start rate, so the step is 0 and
            // 0.1 is returned.
            for (int iteration = 0; iteration < 100; iteration++)
            {
                double presentValue = 0;
                double derivative = 0;
                foreach (XIRRValue value in values)
                {
                    double years = (value.Date - first).TotalDays / 365.0;
                    double discount = Math.Pow(1 + rate, years);
                    presentValue += value.Amount / discount;
                    // The derivative of amount * (1 + r)^-t is -t * amount * (1 + r)^(-t - 1).
                    derivative -= years * value.Amount / (discount * (1 + rate));
                }
                // The derivative is zero when every date equals the earliest, since years is then
                // 0 for each flow; the current rate is returned.
                if (derivative == 0)
                    break;
                double next = rate - presentValue / derivative;
                // At -100% or below, 1 + rate is no longer positive; the step instead goes halfway
                // from the current rate to -1, e.g. from 0.1 to -0.45.
                if (next <= -1)
                    next = (rate - 1) / 2;
                if (Math.Abs(next - rate) < 1e-10)
                    return next;
                rate = next;
            }
            return rate;
        }
    }
}
