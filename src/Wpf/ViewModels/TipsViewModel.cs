/*
 * Backs the tips keypad window: each key press appends its text to Input, C empties it, and Tip
 * parses Input with a dot as the decimal point. Confirm hands the parsed tip to the tips service
 * for this order, where zero clears any pending tip.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// The tips keypad: the keys build the tip, and Confirm keeps it for the order.
    /// </summary>
    public class TipsViewModel : ReactiveObject
    {
        private string _input = "";

        public TipsViewModel(IOperationService operationService, IOrder order, ITipsService tipsService)
        {
            OrderSum = order.ResultSum.ToStringWithCurrencySymbol(CultureInfo.CurrentCulture);
            Buttons = "1234567890".Select(c => new ButtonData { Type = ButtonType.Num, Content = c.ToString() })
                .Append(new ButtonData { Type = ButtonType.Separation, Content = "." })
                .Append(new ButtonData { Type = ButtonType.Clear, Content = "C", IsClean = true })
                .ToList();
            // IsClean marks the clear key; every other key appends its text, so pressing 1, . and
            // 5 gives "1.5".
            Press = ReactiveCommand.Create<ButtonData>(button => Input = button.IsClean ? "" : Input + button.Content);
            Confirm = ReactiveCommand.Create(() => { tipsService.AddTipsInfo(operationService, order.Id, Tip); });
        }

        public string OrderSum { get; }

        public IReadOnlyList<ButtonData> Buttons { get; }

        public ReactiveCommand<ButtonData, Unit> Press { get; }

        public ReactiveCommand<Unit, Unit> Confirm { get; }

        public string Input
        {
            get => _input;
            private set
            {
                this.RaiseAndSetIfChanged(ref _input, value);
                // TipText is computed from Input, so its change is announced here too; without
                // this the shown amount would stay stale.
                this.RaisePropertyChanged(nameof(TipText));
            }
        }

        /// <summary>
        /// Input that is not a number, such as "" or "1..5", counts as 0 instead of failing.
        /// </summary>
        public decimal Tip => decimal.TryParse(Input, NumberStyles.Number, CultureInfo.InvariantCulture, out var tip) ? tip : 0;

        public string TipText => Tip.ToStringWithCurrencySymbol(CultureInfo.CurrentCulture);
    }
}
