/*
 * Checks two static helpers of the WPF program. Logger republishes log entries through
 * PublishLogsEvent and puts a prefix on those from BALManager and HALManager. Mediator calls every
 * action subscribed to a token when Notify is called. Both keep static state, so each test removes
 * its subscriptions before it ends.
 */
using System.Collections.Generic;
using Xunit;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Events;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.HAL;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Models.Enumerations;

namespace Zalretec.KMM.Tests
{
    /// <summary>
    /// Rules of the WPF program that live in classes loading without WPF: the log view's feed and the
    /// mediator that links the pages.
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void Logger_Publish_TagsBusAndHardwareLayerLogsForTheLogView()
        {
            var published = new List<LogEventArgs>();
            LogEventHandler handler = (sender, args) => published.Add(args);
            // The event is static; the finally block detaches the handler even if Publish throws,
            // so later tests do not receive these entries.
            Logger.PublishLogsEvent += handler;
            try
            {
                // Core forwards the BAL/HAL logs with the manager's type as sender
                Logger.Publish(typeof(BALManager), new LogEventArgs(LogLevel.Warning, "port busy", null));
                Logger.Publish(typeof(HALManager), new LogEventArgs(LogLevel.Verbose, "table read", null));
                // Any other sender leaves the message as it is, and the attached exception does
                // not change it.
                Logger.Publish(typeof(ProgramTests), new LogEventArgs(LogLevel.Error, "plain", new System.Exception("x")));
            }
            finally
            {
                Logger.PublishLogsEvent -= handler;
            }

            Assert.Equal(new[] { "[BAL] port busy", "[HAL] table read", "plain" }, published.ConvertAll(p => p.Message));
            // Levels pass through unchanged.
            Assert.Equal(new[] { LogLevel.Warning, LogLevel.Verbose, LogLevel.Error }, published.ConvertAll(p => p.Level).ToArray());
        }

        [Fact]
        public void Mediator_Notify_ReachesEverySubscribedPageUntilItUnsubscribes()
        {
            var informationPage = new List<object>();
            var sequencePage = new List<object>();
            System.Action<object> information = obj => informationPage.Add(obj);
            System.Action<object> sequence = obj => sequencePage.Add(obj);

            Mediator.Subscribe(MediatorToken.SelectedDeviceUpdated, information);
            Mediator.Subscribe(MediatorToken.SelectedDeviceUpdated, sequence);
            // Both subscribers receive "first"; once sequence unsubscribes, only information
            // receives "second".
            Mediator.Notify(MediatorToken.SelectedDeviceUpdated, "first");
            Mediator.Unsubscribe(MediatorToken.SelectedDeviceUpdated, sequence);
            Mediator.Notify(MediatorToken.SelectedDeviceUpdated, "second");
            // Removing the last action leaves no subscriber of this test on the shared token.
            Mediator.Unsubscribe(MediatorToken.SelectedDeviceUpdated, information);

            Assert.Equal(new object[] { "first", "second" }, informationPage);
            Assert.Equal(new object[] { "first" }, sequencePage);
        }
    }
}
