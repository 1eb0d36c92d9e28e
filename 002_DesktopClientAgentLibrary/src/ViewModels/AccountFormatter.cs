/*
 * Turns account, credit, quota and job data into display strings and limit checks for the agent
 * UI. Every label and time-unit word is looked up once through the translation provider in the
 * constructor. The money and quota texts read the currency symbol and precision from the server
 * config service on each call, and use two decimals when no config is loaded. Quota checks go
 * through IsQuotaLimitReached, which takes the price path when a price limit is set and the page
 * path otherwise; its QuotaStatus result drives both GetQuota and IsPrintingDisabled.
 * FormatRemainingTime and its unit helpers build the countdown shown in quota tooltips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi.Models.Accounts;
using DesktopClient.Shared.RestApi.Models.Jobs;
using DesktopClient.Shared.RestApi.Models.ServerConfig;
using System.Globalization;
using Sellerex.Extensions;

namespace DesktopClient.Agent.Library.ViewModels;

public class AccountFormatter
{
    private readonly UserSessionManager _userSessionManager;
    private readonly ServerConfigService _serverConfigService;
    private readonly string _totalLimit;
    private readonly string _monoLimit;
    private readonly string _colorLimit;
    private readonly string _scanLimit;
    private readonly string _creditSpent;
    private readonly string _quotaSpent;
    private readonly string _totalPages;
    private readonly string _monoPages;
    private readonly string _colorPages;
    private readonly string _quotaCostBalance;
    private readonly string _scanPages;
    private readonly string _creditBalance;
    private readonly string _creditBalanceExternal;
    private readonly string _second;
    private readonly string _seconds;
    private readonly string _minute;
    private readonly string _minutes;
    private readonly string _hour;
    private readonly string _hours;
    private readonly string _day;
    private readonly string _days;
    private readonly string _month;
    private readonly string _months;
    /// <summary>
    /// Each of these four description templates receives three arguments from GetQuotaTooltip: the
    /// used amount, the limit including boost, and either a whole-day count or the remaining-time
    /// text.
    /// </summary>
    private readonly string _costQuotaDescription;
    private readonly string _pagesQuotaDescription;
    private readonly string _lastXDaysCostQuotaDescription;
    private readonly string _lastXDaysPagesQuotaDescription;

    /// <summary>
    /// Translations are resolved only here and kept in readonly fields, so a language change after
    /// construction does not reach this instance's labels.
    /// </summary>
    public AccountFormatter(UserSessionManager userSessionManager, ServerConfigService serverConfigService, ITranslationProvider translationProvider)
    {
        _userSessionManager = userSessionManager;
        _serverConfigService = serverConfigService;

        _totalLimit = translationProvider.GetTranslation("Accounts.Quota.TotalLimit");
        _monoLimit = translationProvider.GetTranslation("Accounts.Quota.MonoLimit");
        _colorLimit = translationProvider.GetTranslation("Accounts.Quota.ColorLimit");
        _scanLimit = translationProvider.GetTranslation("Accounts.Quota.ScanLimit");
        _creditSpent = translationProvider.GetTranslation("Accounts.Credit.Spent");
        _quotaSpent = translationProvider.GetTranslation("Accounts.Quota.Spent");
        _totalPages = translationProvider.GetTranslation("Accounts.Quota.TotalPages");
        _monoPages = translationProvider.GetTranslation("Accounts.Quota.MonoPages");
        _colorPages = translationProvider.GetTranslation("Accounts.Quota.ColorPages");
        _quotaCostBalance = translationProvider.GetTranslation("Accounts.Quota.CostBalance");
        _scanPages = translationProvider.GetTranslation("Accounts.Quota.ScanPages");
        _creditBalance = translationProvider.GetTranslation("Accounts.Credit.Balance");
        _creditBalanceExternal = translationProvider.GetTranslation("Accounts.Credit.ExternalBalance");
        _second = translationProvider.GetTranslation("DateTime.Second");
        _seconds = translationProvider.GetTranslation("DateTime.Seconds");
        _minute = translationProvider.GetTranslation("DateTime.Minute");
        _minutes = translationProvider.GetTranslation("DateTime.Minutes");
        _hour = translationProvider.GetTranslation("DateTime.Hour");
        _hours = translationProvider.GetTranslation("DateTime.Hours");
        _day = translationProvider.GetTranslation("DateTime.Day");
        _days = translationProvider.GetTranslation("DateTime.Days");
        _month = translationProvider.GetTranslation("DateTime.Month");
        _months = translationProvider.GetTranslation("DateTime.Months");
        _costQuotaDescription = translationProvider.GetTranslation("Accounts.Quota.CostRenewDetails");
        _pagesQuotaDescription = translationProvider.GetTranslation("Accounts.Quota.PagesRenewDetails");
        _lastXDaysCostQuotaDescription = translationProvider.GetTranslation("Accounts.Quota.LastXDaysCostRenewDetails");
        _lastXDaysPagesQuotaDescription = translationProvider.GetTranslation("Accounts.Quota.LastXDaysPagesRenewDetails");
    }

    /// <summary>
    /// Returns empty text when the account has no limits. Returns a parenthesised spent label when
    /// IsCreditLimitReached reports the credit used up, or too small for the job. Otherwise returns
    /// the price limit as money. A missing price formats as zero, because IsCreditLimitReached is
    /// false for it.
    /// </summary>
    public string GetCredit(Account account, Job? job = null)
    {
        if (account.Limits == null)
        {
            return string.Empty;
        }

        if (IsCreditLimitReached(account, job))
        {
            return $"({_creditSpent})";
        }

        return FormatMoney(account.Limits.Price.GetValueOrDefault());
    }

    public string GetCreditName(Account account)
    {
        // Only the exact, case-sensitive reference "externalAccount" selects the external balance
        // label.
        bool isExternal = account.Reference == "externalAccount";
        return isExternal ? _creditBalanceExternal : _creditBalance;
    }

    public string GetCreditBalance(CreditInfo creditInfo)
    {
        // Goes through FormatMoney, so sign and symbol placement follow the user's culture.
        return FormatMoney(creditInfo.Balance.Amount);
    }

    public string GetQuota(Account account, Job? job)
    {
        // Past this check Limits is non-null, because IsQuotaUnlimited returns true for null
        // Limits. It also returns true when neither Total nor Price is set, even if Color, Mono or
        // Scan are.
        if (IsQuotaUnlimited(account))
        {
            return string.Empty;
        }

        var (reached, printingDenied) = IsQuotaLimitReached(account, job);

        // A reached limit shows the spent label only when printing is also denied; a reached quota
        // that still allows printing shows nothing rather than the limits.
        if (reached)
        {
            if (printingDenied)
            {
                return $"({_quotaSpent})";
            }

            return string.Empty;
        }

        // Parts are added in the order total, color, mono, scan, price and joined with " / ". For
        // example, Total 100 and Color 20 give "(100 <total label> / 20 <color label>)".
        var limitParts = new List<string>();

        if (account.Limits.Total is not null)
        {
            limitParts.Add($"{account.Limits.Total} {_totalLimit}");
        }

        if (account.Limits.Color.HasValue)
        {
            limitParts.Add($"{account.Limits.Color} {_colorLimit}");
        }

        if (account.Limits.Mono.HasValue)
        {
            limitParts.Add($"{account.Limits.Mono} {_monoLimit}");
        }

        if (account.Limits.Scan.HasValue)
        {
            limitParts.Add($"{account.Limits.Scan} {_scanLimit}");
        }

        if (account.Limits.Price.HasValue)
        {
            var serverConfig = _serverConfigService.ServerConfig;
            // Unlike FormatMoney, this uses the N format of the current thread culture and always
            // places the currency symbol after the number.
            string formattedPrice = $"{account.Limits.Price.Value.ToString($"N{serverConfig?.Locale.CurrencyPrecision ?? 2}")}";
            string? currencySymbol = serverConfig?.Locale.Currency;

            if (currencySymbol is not null)
            {
                formattedPrice += $" {currencySymbol}";
            }

            limitParts.Add(formattedPrice);
        }

        return $"({string.Join(" / ", limitParts)})";
    }

    public string GetQuotaCounterName(DesktopClient.Shared.RestApi.Models.Accounts.Quota quota)
    {
        // Counter 4 is the cost counter, which GetQuotaBalance and GetQuotaTooltip format as
        // money; any code outside 1 to 5 throws ArgumentException.
        return quota.Counter switch
        {
            1 => _totalPages,
            2 => _colorPages,
            3 => _scanPages,
            4 => _quotaCostBalance,
            5 => _monoPages,
            _ => throw new ArgumentException($"Counter {quota.Counter} is not supported")
        };
    }

    public string GetQuotaBalance(DesktopClient.Shared.RestApi.Models.Accounts.Quota quota)
    {
        // Remaining amount is limit plus boost minus used; for example, limit 100, boost 20 and
        // used 30 give 90. Only the cost counter is money-formatted; the others use the invariant
        // culture, so the digits do not depend on the current culture.
        if (quota.Counter == 4)
        {
            return FormatMoney(quota.CounterLimit + quota.TotalBoost - quota.CounterValue);
        }

        return (quota.CounterLimit + quota.TotalBoost - quota.CounterValue).ToString(CultureInfo.InvariantCulture);
    }

    public string GetQuotaTooltip(DesktopClient.Shared.RestApi.Models.Accounts.Quota quota)
    {
        if (quota.Counter == 4)
        {
            string formattedCostCounterValue = FormatMoney(quota.CounterValue);
            string formattedCostCounterLimit = FormatMoney(quota.CounterLimit + quota.TotalBoost);

            // Period 5 means LAST_X_DAYS
            if (quota.Period == 5)
            {
                // The window length is truncated, so a ValidFrom to ValidTill span of 30.9 days
                // reports 30.
                int numberOfDays = (int)(quota.ValidTill - quota.ValidFrom).TotalDays;
                return string.Format(_lastXDaysCostQuotaDescription, formattedCostCounterValue, formattedCostCounterLimit, numberOfDays);
            }

            // A ValidTill less than a second ahead, or already past, yields an empty
            // remaining-time string.
            string remainingTime = FormatRemainingTime(quota.ValidTill);
            return string.Format(_costQuotaDescription, formattedCostCounterValue, formattedCostCounterLimit, remainingTime);
        }

        // Period 5 means LAST_X_DAYS
        if (quota.Period == 5)
        {
            int numberOfDays = (int)(quota.ValidTill - quota.ValidFrom).TotalDays;
            return string.Format(_lastXDaysPagesQuotaDescription, quota.CounterValue, quota.CounterLimit + quota.TotalBoost, numberOfDays);
        }

        string remainingTimeInStringFormat = FormatRemainingTime(quota.ValidTill);
        return string.Format(_pagesQuotaDescription, quota.CounterValue, quota.CounterLimit + quota.TotalBoost, remainingTimeInStringFormat);
    }

    /// <summary>
    /// Without a job, credit counts as reached when the price limit is zero or negative. With a
    /// job, the larger end of its price range is subtracted; for example, limit 5 and range 2 to 6
    /// give -1, so the limit is reached. Accounts without a price limit never reach it.
    /// </summary>
    public static bool IsCreditLimitReached(Account account, Job? job = null)
    {
        if (account.Limits?.Price is not null)
        {
            if (job is null)
            {
                return account.Limits.Price.Value <= 0;
            }

            double givenCredit = job.PriceRange.Max > job.PriceRange.Min
                ? job.PriceRange.Max
                : job.PriceRange.Min;

            return account.Limits.Price.Value - givenCredit < 0;
        }

        return false;
    }

    /// <summary>
    /// Printing counts as disabled only when a quota is reached and its deny settings forbid this
    /// print.
    /// </summary>
    public bool IsPrintingDisabled(Account account, Job? job)
    {
        var (reached, printingDenied) = IsQuotaLimitReached(account, job);
        return reached && printingDenied;
    }

    private QuotaStatus IsQuotaLimitReached(Account account, Job? job)
    {
        if (account.Limits is null)
        {
            return new QuotaStatus(false, false);
        }

        // A price limit takes precedence, so page limits are not checked when Price is set.
        if (account.Limits.Price is not null)
        {
            return IsPriceQuotaReached(account, job);
        }

        return IsPagesQuotaReached(account, job);
    }

    /// <summary>
    /// Positional record that callers deconstruct into (reached, printingDenied).
    /// </summary>
    private sealed record QuotaStatus(bool Reached, bool PrintingDenied);

    private static QuotaStatus IsPagesQuotaReached(Account account, Job? job)
    {
        // Unset limits become int.MaxValue, so subtracting a job's page count cannot make them
        // negative. Only the total, color and mono limits are checked here, not scan.
        int allTotal = account.Limits!.Total ?? int.MaxValue;
        int allColor = account.Limits.Color ?? int.MaxValue;
        int allMono = account.Limits.Mono ?? int.MaxValue;
        bool colorOutOfPages;
        bool monoOutOfPages;
        bool totalOutOfPages;

        if (job is null)
        {
            // Without a job, a limit counts as reached only when it equals zero.
            colorOutOfPages = allColor == 0;
            monoOutOfPages = allMono == 0;
            totalOutOfPages = allTotal == 0;
        }
        else
        {
            // Color and mono limits matter only when the job has pages of that kind, while total
            // always does. For example, Total 10 and PageCount 12 leave -2, so the limit is
            // reached.
            colorOutOfPages = job.ColorCount > 0 && allColor - job.ColorCount < 0;
            monoOutOfPages = job.MonoCount > 0 && allMono - job.MonoCount < 0;
            totalOutOfPages = allTotal - job.PageCount < 0;
        }

        bool reached = colorOutOfPages || monoOutOfPages || totalOutOfPages;
        // Short-circuiting means DenyAnyPrint is consulted only when a limit is reached.
        bool printingDenied = reached &&
                              ((DenyAccess)account.Limits?.DenyAccess!).DenyAnyPrint();
        return new QuotaStatus(reached, printingDenied);
    }

    private static QuotaStatus IsPriceQuotaReached(Account account, Job? job)
    {
        // Unlike the page path, printingDenied here is set from the deny flags whether or not the
        // limit is reached; IsPrintingDisabled combines it with Reached.
        var denyAccess = (DenyAccess)account.Limits?.DenyAccess!;
        var allLimitPrice = account.Limits.Price.GetValueOrDefault(int.MaxValue);
        bool printingDenied = false;
        bool reached;

        if (job is null)
        {
            // Without a job, the price limit counts as reached when the AlmostEqualTo extension
            // finds it equal to zero.
            reached = allLimitPrice.AlmostEqualTo(0);
            printingDenied |= denyAccess.DenyAnyPrint();
        }
        else
        {
            // With a job, the larger end of its price range must fit in the remaining limit. The
            // deny check is narrowed to the job's content, so a color-only deny does not block a
            // job without color pages.
            reached = allLimitPrice - Math.Max(job.PriceRange.Max, job.PriceRange.Min) < 0;
            printingDenied |= denyAccess.DenyPrint() ||
                              (denyAccess.DenyPrintColor() && job.ColorCount > 0) ||
                              (denyAccess.DenyPrintMono() && job.MonoCount > 0);
        }

        return new QuotaStatus(reached, printingDenied);
    }

    private static bool IsQuotaUnlimited(Account account)
    {
        if (account.Limits is not null)
        {
            return account.Limits.Total is null && !account.Limits.Price.HasValue;
        }

        return true;
    }

    /// <summary>
    /// Min is shown only when positive and not almost equal to Max, and Max only when positive. For
    /// example, 2 to 5 gives "2.00 - 5.00" with FormatMoney's symbol and precision, 5 to 5 gives
    /// only the max, and 0 to 0 gives an empty string.
    /// </summary>
    public string FormatRange(PriceRange priceRange)
    {
        string formattedValue = string.Empty;

        if (priceRange.Min > 0 && !priceRange.Min.AlmostEqualTo(priceRange.Max))
        {
            formattedValue = FormatMoney(priceRange.Min);
        }

        if (priceRange.Max > 0)
        {
            string max = FormatMoney(priceRange.Max);
            formattedValue = !string.IsNullOrEmpty(formattedValue)
                ? formattedValue + " - " + max
                : max;
        }

        return formattedValue;
    }

    /// <summary>
    /// The number always uses N with the server's currency precision, or 2 without config. With no
    /// currency symbol, the result is that number in the current thread culture. With a symbol, the
    /// user's language culture decides where symbol and sign go, through its currency positive or
    /// negative pattern.
    /// </summary>
    public string FormatMoney(double value)
    {
        // Do not allow undefined culture info
        string culture = _userSessionManager.UserSession?.User.Lang ?? "en";
        var serverConfig = _serverConfigService.ServerConfig;
        int currencyPrecision = serverConfig?.Locale.CurrencyPrecision ?? 2;
        var currencySymbol = serverConfig?.Locale.Currency;
        var formattedString = value.ToString($"N{currencyPrecision}");

        if (currencySymbol is not null)
        {
            var cultureInfo = new CultureInfo(culture);
            var numberFormat = cultureInfo.NumberFormat;
            string? format = null;

            // Format string for amount greater or equal to 0
            if (value >= 0)
            {
                // {0} is the symbol and {1} the number. A space always separates them, so patterns
                // 0 and 2 give the same layout, as do 1 and 3.
                switch (numberFormat.CurrencyPositivePattern)
                {
                    case 0:
                        // $n
                        format = $"{{0}} {{1:N{currencyPrecision}}}";
                        break;
                    case 1:
                        // n$
                        format = $"{{1:N{currencyPrecision}}} {{0}}";
                        break;
                    case 2:
                        // $ n
                        format = $"{{0}} {{1:N{currencyPrecision}}}";
                        break;
                    case 3:
                        // n $
                        format = $"{{1:N{currencyPrecision}}} {{0}}";
                        break;
                    default:
                        throw new ArgumentException($"Invalid currency positive pattern {numberFormat.CurrencyNegativePattern}");
                }

                // Passing cultureInfo makes the N specifier use that culture's separators. For
                // example, 1234.5 with precision 2 and symbol "€" under pattern 3 gives "1,234.50
                // €" in a culture that groups with commas.
                formattedString = string.Format(cultureInfo, format, currencySymbol, value);
            }

            // Format string for amount less than 0
            if (value < 0)
            {
                // Negative patterns place the culture's negative sign or parentheses themselves,
                // so the value is formatted below as its magnitude.
                switch (numberFormat.CurrencyNegativePattern)
                {
                    case 0:
                    case 1:
                        // ($n) & -$n
                        format = $"{numberFormat.NegativeSign}{{0}} {{1:N{currencyPrecision}}}";
                        break;
                    case 2:
                        // $-n
                        format = $"{{0}} {numberFormat.NegativeSign}{{1:N{currencyPrecision}}}";
                        break;
                    case 3:
                        // $n-
                        format = $"{{0}} {{1:N{currencyPrecision}}}{numberFormat.NegativeSign}";
                        break;
                    case 4:
                        // (n $)
                        format = $"({{1:N{currencyPrecision}}} {{0}})";
                        break;
                    case 5:
                        // -n $
                        format = $"{numberFormat.NegativeSign}{{1:N{currencyPrecision}}} {{0}}";
                        break;
                    case 6:
                        // n-$
                        format = $"{{1:N{currencyPrecision}}}{numberFormat.NegativeSign} {{0}}";
                        break;
                    case 7:
                        // n$-
                        format = $"{{1:N{currencyPrecision}}} {{0}}{numberFormat.NegativeSign}";
                        break;
                    case 8:
                        // -n $
                        format = $"{numberFormat.NegativeSign}{{1:N{currencyPrecision}}} {{0}}";
                        break;
                    case 9:
                        // -$ n
                        format = $"{numberFormat.NegativeSign}{{0}} {{1:N{currencyPrecision}}}";
                        break;
                    case 10:
                        // n $-
                        format = $"{{1:N{currencyPrecision}}} {{0}}{numberFormat.NegativeSign}";
                        break;
                    case 11:
                        // $ n-
                        format = $"{{0}} {{1:N{currencyPrecision}}}{numberFormat.NegativeSign}";
                        break;
                    case 12:
                        // $ -n
                        format = $"{{0}} {numberFormat.NegativeSign}{{1:N{currencyPrecision}}}";
                        break;
                    case 13:
                        // n- $
                        format = $"{{1:N{currencyPrecision}}}{numberFormat.NegativeSign} {{0}}";
                        break;
                    case 14:
                        // ($ n)
                        format = $"({{0}} {{1:N{currencyPrecision}}})";
                        break;
                    case 15:
                        // (n $)
                        format = $"({{1:N{currencyPrecision}}} {{0}})";
                        break;
                    default:
                        throw new ArgumentException($"Invalid currency negative pattern {numberFormat.CurrencyNegativePattern}");
                }

                // Multiplying by -1 gives the magnitude; for example, -3.5 with pattern 8, symbol
                // "€" and negative sign "-" becomes "-3.50 €".
                formattedString = string.Format(cultureInfo, format, currencySymbol, value*-1);
            }
        }

        return formattedString ?? "";
    }

    /// <summary>
    /// Measures from the local clock to dateTime and shows the largest unit that applies plus the
    /// next smaller one. That is months and days, else days and hours, else hours and minutes, else
    /// minutes and seconds, else seconds alone.
    /// </summary>
    private string FormatRemainingTime(DateTime dateTime)
    {
        DateTime currentTime = DateTime.Now;
        TimeSpan remainingTime = dateTime - currentTime;

        // monthDifference reaches 1 only when a full calendar month remains by day of month;
        // shorter spans fall through to the day and hour branches.
        int monthDifference = GetMonthDifference(dateTime, currentTime);
        if (monthDifference >= 1)
        {
            // Same day (capped at the month's length) and time as now, but in the target's month,
            // stepped back a month if past the target or if the day had to be capped, so only days
            // beyond whole months remain.
            // E.g. now day 10 at 12:00, target two months later on day 25 at 08:00, gives 2 months
            // and 14 days.
            var currentSamePointInTimeInLastTimeUnit = new DateTime(
                dateTime.Year,
                dateTime.Month,
                Math.Min(currentTime.Day, DateTime.DaysInMonth(dateTime.Year, dateTime.Month)),
                currentTime.Hour,
                currentTime.Minute,
                currentTime.Second,
                DateTimeKind.Unspecified);

            if (currentSamePointInTimeInLastTimeUnit > dateTime || currentSamePointInTimeInLastTimeUnit.Day != currentTime.Day)
            {
                currentSamePointInTimeInLastTimeUnit = currentTime.AddMonths(monthDifference);
            }

            // Only whole days of the leftover span are shown; hours are dropped in the month
            // branch.
            var differenceInFullDays = dateTime - currentSamePointInTimeInLastTimeUnit;
            return GetMonthsString(monthDifference) + " " + GetDaysString(differenceInFullDays.Days);
        }

        if (remainingTime.TotalDays > 1)
        {
            // The larger unit uses the truncated total and the smaller one the component; for
            // example, 1.5 days gives 1 day and 12 hours. A zero component gives an empty part
            // after the space.
            return GetDaysString(remainingTime.TotalDays) + " " + GetHoursString(remainingTime.Hours);
        }

        if (remainingTime.TotalHours > 1)
        {
            return GetHoursString(remainingTime.TotalHours) + " " + GetMinutesString(remainingTime.Minutes);
        }

        if (remainingTime.TotalMinutes > 1)
        {
            return GetMinutesString(remainingTime.TotalMinutes) + " " + GetSecondsString(remainingTime.Seconds);
        }

        // Under a minute, or once dateTime has passed, this is the seconds component alone, which
        // is empty below one.
        return GetSecondsString(remainingTime.Seconds);
    }

    /// <summary>
    /// Counts whole months by calendar fields, subtracting one unless date1's day is later than
    /// date2's. For example, 25 March against 10 January gives 2, while 10 March against 10 January
    /// gives 1. Times of day are ignored.
    /// </summary>
    private static int GetMonthDifference(DateTime date1, DateTime date2)
    {
        int yearDifference = (date1.Year - date2.Year) * 12;
        int monthDifference = date1.Month - date2.Month;
        return yearDifference + monthDifference + (date1.Day > date2.Day ? 0 : -1);
    }

    /// <summary>
    /// Values below 1 give empty text, 1 gives the singular label and 2 or more the plural. The
    /// other unit helpers follow the same rule and truncate fractions, so 1.9 hours reads as 1
    /// hour.
    /// </summary>
    private string GetMonthsString(int number)
    {
        if (number < 1)
        {
            return string.Empty;
        }

        if (number >= 2)
        {
            return $"{number} {_months}";
        }

        return $"{number} {_month}";
    }

    private string GetDaysString(double number)
    {
        if (number < 1)
        {
            return string.Empty;
        }

        if (number >= 2)
        {
            return $"{(int)number} {_days}";
        }

        return $"{(int)number} {_day}";
    }

    private string GetHoursString(double number)
    {
        if (number < 1)
        {
            return string.Empty;
        }

        if (number >= 2)
        {
            return $"{(int)number} {_hours}";
        }

        return $"{(int)number} {_hour}";
    }

    private string GetMinutesString(double number)
    {
        if (number < 1)
        {
            return string.Empty;
        }

        if (number >= 2)
        {
            return $"{(int)number} {_minutes}";
        }

        return $"{(int)number} {_minute}";
    }

    private string GetSecondsString(double number)
    {
        if (number < 1)
        {
            return string.Empty;
        }

        if (number >= 2)
        {
            return $"{(int)number} {_seconds}";
        }

        return $"{(int)number} {_second}";
    }
}
