/*
 * Checks that the regression view passes its arguments to the regression procedure and maps its
 * answer. The constructor registers two sources and the energy and temperature measurements. The
 * test stores a Linear answer and a Quadratic one keyed on the expected parameters, runs the
 * provider, and compares the named columns.
 */
using System;
using IonDataApi;
using JaldeMex.Power.Solutions.Regression.View.Provider;
using Xunit;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>The Regression view (018): its arguments become the parameters of the product database's regression procedure.</summary>
    [Collection(ReportingCollection.Name)]
    public sealed class RegressionViewTests
    {
        public RegressionViewTests()
        {
            DataStore.Clear();
            Source(1, "Main");
            Source(2, "Outdoor");
            Measurement(10, "Interval Energy", "kWh");
            Measurement(20, "Temperature", "°C");
        }

        [Fact]
        public void Regression_PassesItsArgumentsToTheProcedure_AndGivesItsRowsWithTheMeasurementNames()
        {
            // The X and Y ids arrive as strings, the local month as UTC bounds at 05:00, and the
            // other options unchanged.
            void Answer(string regressionType, double slope) => Row("Custom_SP_Regression_Analysis",
                "@XDeviceID", "2", "@XMeasurementID", "20", "@YDeviceID", "1", "@YMeasurementID", "10",
                "@StartDate", new DateTime(2026, 1, 1, 5, 0, 0, DateTimeKind.Utc), "@StopDate", new DateTime(2026, 2, 1, 5, 0, 0, DateTimeKind.Utc),
                "@XAxisCalculationMethod", "Average", "@DegreeDaysPivotPoint", "18", "@YAxisCalculationMethod", "Sum",
                "@AggregationMethod", "Day", "@RegressionType", regressionType, "@ExcludeDaysWithLessThan80percent", true,
                "@ExcludeDaysWithStopLesserThanStart", false, "@ExcludeIncompleteWeeks", true,
                "XMeasurementID", 20, "YMeasurementID", 10, "XDeviceName", "Outdoor", "YDeviceName", "Main",
                "XValue", 4.5, "YValue", 120.0, "YREG", 118.25, "Slope", slope, "YIntersect", 130.0, "R2", 0.93);
            Answer("Linear", -2.5);
            Answer("Quadratic", -9.0); // the answer to another regression type

            var provider = new RegressionViewProvider(); // licensed: the host checks the licence, the test calls the view itself
            // The argument names carry the procedure's @ parameter names.
            var result = Run(provider, ("@XDeviceID", Sources(2)), ("@XMeasurementID", Measurements(20)),
                ("@YDeviceID", Sources(1)), ("@YMeasurementID", Measurements(10)),
                ("@DateRange", Range(new DateTime(2026, 1, 1), new DateTime(2026, 2, 1))),
                ("@XAxisCalculationMethod", "Average"), ("@DegreeDaysPivotPoint", "18"), ("@YAxisCalculationMethod", "Sum"),
                ("@AggregationMethod", "Day"), ("@RegressionType", "Linear"), ("@ExcludeDaysWithLessThan80percent", true),
                ("@ExcludeDaysWithStopLesserThanStart", false), ("@ExcludeIncompleteWeeks", true));

            Assert.Equal("IE7_XY_Regression", provider.FeatureId);
            Assert.Equal("ReportView_Regression", result.Table.TableName);
            // Names and units come from the registered measurements 20 and 10, and the slope of
            // -2.5 shows that the Linear answer was the one returned.
            Assert.Equal("Outdoor Temperature °C 4.5 Main Interval Energy kWh 120 118.25 -2.5 130 0.93",
                result.Rows("XDeviceName", "XTopicName", "XTopicUnit", "XValue", "YDeviceName", "YTopicName", "YTopicUnit", "YValue", "YREG", "Slope", "YIntersect", "R2"));
            // No messages are raised when the procedure answers the call.
            Assert.Empty(result.Messages);
        }
    }
}
