/*
 * Checks the pile helpers, vertical names and the calendar on the engine harness, so logged errors
 * can be counted. Pile strings are formatted and parsed, and a position is interpolated between a
 * parent's children. CalendarData's day, month and year lists are measured, and a click on a built
 * Calendar day item reaches onDayClick.
 */
using System;
using System.Linq;
using SpringGUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    /// <summary>Job 17: pile strings, pile positions, vertical names, calendar grids and a day click.</summary>
    public class TextAndDateHelpersTests : EngineTest
    {
        [Fact]
        public void PileStringsConvertBothWays()
        {
            // 12345 splits into 12 thousands before "+" and 345 after; 5007 gives "5+007", the
            // remainder padded to three digits.
            Assert.Equal("K12+345", GlobalUtility.Number2PileStr("K", 12345));
            Assert.Equal("K5+007", GlobalUtility.Number2PileStr("K", 5007));
            // The fraction after the metres is dropped, and a string with no "+" parses as plain
            // metres.
            Assert.Equal(12345, GlobalUtility.PileStr2Num("K12+345.6"));
            Assert.Equal(678, GlobalUtility.PileStr2Num("678"));
            // A newline follows each character, so the name reads top to bottom; an empty name
            // stays empty.
            Assert.Equal("隧\n道\n", GlobalUtility.NameEnter("隧道"));
            Assert.Equal(string.Empty, GlobalUtility.NameEnter(""));
        }

        [Fact]
        public void PilePositionInterpolatesBetweenChildrenAndRejectsOutOfRange()
        {
            // Three children at x 0, 10 and 20 act as the pile points.
            var parent = new GameObject("Piles").transform;
            for (int i = 0; i < 3; i++)
            {
                var point = new GameObject("P" + i).transform;
                point.SetParent(parent);
                point.position = new Vector3(i * 10, 0, 0);
            }

            // The results fit a fractional child index of (pile − third argument) / second
            // argument: (50 + 100) / 100 = 1.5, halfway between x 10 and 20 is 15.
            Assert.Equal(new Vector3(15, 0, 0), GlobalUtility.GetPilePosition(parent, 50, 100, -100));
            Assert.Equal(new Vector3(20, 0, 0), GlobalUtility.GetPilePosition(parent, 100, 50));
            // Index 500 / 100 = 5 is past the last child, and a step of 0 cannot divide; both give
            // Vector3.zero and log one error each.
            Assert.Equal(Vector3.zero, GlobalUtility.GetPilePosition(parent, 500, 100));
            Assert.Equal(Vector3.zero, GlobalUtility.GetPilePosition(parent, 50, 0));
            Assert.Equal(2, Errors.Count);
        }

        [Fact]
        public void CalendarGridsHaveTheirSizes()
        {
            var data = new CalendarData();
            var days = data.Days(new DateTime(2026, 7, 15));
            // Six weeks of seven days fill the grid.
            Assert.Equal(42, days.Count);
            // 1 July 2026 is a Wednesday: three days of June come first.
            Assert.Equal(new DateTime(2026, 6, 28), days[0]);
            Assert.Equal(new DateTime(2026, 7, 1), days[3]);
            // A month starting on Sunday still begins with a week of the previous month.
            Assert.Equal(new DateTime(2026, 2, 22), data.Days(new DateTime(2026, 3, 1))[0]);
            // A year view lists its 12 months; the year list runs from five years before the given
            // year to six after.
            Assert.Equal(12, data.Months(new DateTime(2026, 5, 5)).Count);
            var years = data.Years(new DateTime(2026, 5, 5));
            Assert.Equal(2021, years.First().Year);
            Assert.Equal(2032, years.Last().Year);
        }

        [Fact]
        public void CalendarDayClickReachesOnDayClick()
        {
            var go = new GameObject("Calendar");
            var calendar = go.AddComponent<Calendar>();
            DateTime clicked = default(DateTime);
            calendar.onDayClick.AddListener(d => clicked = d);

            // Adding Calendar builds its 42 day items at once, as children of its object.
            Assert.Equal(42, go.transform.childCount);
            Transform item = go.transform.GetChild(10);
            // The expected date comes from today's grid, so the test follows the current month.
            var day = new CalendarData().Days(DateTime.Today)[10];
            Assert.Equal(day.Day.ToString(), item.Find("Text").GetComponent<Text>().text);
            item.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(day, clicked);
        }
    }
}
