using System;

namespace Bralerio.Shared
{
    public static class DateLibrary
    {
        /// <summary>
        /// Completed years on onDate. With nearestBirthday, one more once over half a year has
        /// passed since the last birthday.
        /// </summary>
        public static int CalculateAge(bool nearestBirthday, DateTime birthDate, DateTime onDate)
        {
            birthDate = birthDate.Date;
            onDate = onDate.Date;
            int age = onDate.Year - birthDate.Year;
            if (birthDate.AddYears(age) > onDate)
                age--;
            if (nearestBirthday && birthDate.AddYears(age).AddMonths(6) < onDate)
                age++;
            return age;
        }
    }
}
