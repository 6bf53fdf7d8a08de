/*
 * Builds a PIN entry screen from nested grids: a blue header label, a number pad, OK and Cancel
 * buttons, and a busy overlay. The bindable properties push each new value straight into the
 * matching label or button, so setting Title or OkText after construction updates what is shown.
 * Callers get the PIN from WaitForPinEntry or WaitForPin. Each installs a fresh OkCommand and
 * returns a task that completes only when the entered PIN passes its checks, and for WaitForPin
 * those checks include a server call through AuthService.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Utils;
using ZENLANIX.Client.Shared.Views;

using Xamarin.Forms;

namespace ZENLANIX.Client.Shared.Controls {

	public class PinPage : BaseContentPage {
		/// <summary>
		/// The callback copies the new title into the header label, and a null value shows as an
		/// empty string.
		/// </summary>
		public static BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(PinPage), "Enter PIN", propertyChanged:
		(bindable, oldValue, newValue) => {
			var page = bindable as PinPage;
			page.headerTitle.Text = newValue as string ?? "";
		});

		public static BindableProperty OkTextProperty = BindableProperty.Create("OkText", typeof(string), typeof(PinPage), "Accept", propertyChanged:
		(bindable, oldValue, newValue) => {
			var page = bindable as PinPage;
			page.ok.Text = newValue as string ?? "";
		});

		public static BindableProperty OkCommandProperty = BindableProperty.Create("OkCommand", typeof(ICommand), typeof(PinPage), null, propertyChanged: (bindable, oldValue, newValue) => {
			(bindable as PinPage).ok.Command = ((ICommand)newValue);
		});

		public static BindableProperty CancelTextProperty = BindableProperty.Create("CancelText", typeof(string), typeof(PinPage), "Cancel", propertyChanged:
		(bindable, oldValue, newValue) => {
			var page = bindable as PinPage;
			page.cancel.Text = newValue as string ?? "";
		});

		/// <summary>
		/// The Cancel button is visible only while a command is set, so assigning null hides it
		/// again.
		/// </summary>
		public static BindableProperty CancelCommandProperty = BindableProperty.Create("CancelCommand", typeof(ICommand), typeof(PinPage), null, propertyChanged: (bindable, oldValue, newValue) => {
			var page = bindable as PinPage;
			page.cancel.Command = ((ICommand)newValue);
			page.cancel.IsVisible = (newValue != null);
		});

		public bool BlockBackButton { get; set; }

		/// <summary>
		/// Returning true marks the back press as handled, so the hardware back button does nothing
		/// while BlockBackButton is set.
		/// </summary>
		protected override bool OnBackButtonPressed() {
			return BlockBackButton;
		}

		Button ok, cancel;
		PinPad pinpad;
		Grid headerGrid;
		Label headerTitle;
		private BusyIndicator busy;

		public PinPage()
		{
		    this.busy = new BusyIndicator();
			// The defaults are copied here by hand because propertyChanged does not fire for a
			// property's default value, so the label would otherwise start blank.
			headerTitle = new Label() { TextColor = ColorResources.White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Text = this.Title };
			headerTitle.FontSize = Device.GetNamedSize(NamedSize.Large, headerTitle);
			BackgroundColor = ColorResources.White;
			headerGrid = new Grid { BackgroundColor = ColorResources.FCBlue, HeightRequest = 50, Children = { headerTitle } };
			Grid.SetRow(headerGrid, 0);
			// The pad fills the star-sized row 0 of buttonsGrid, and OK and Cancel share the
			// auto-sized row 1, aligned End and Start so they sit at opposite sides.
			pinpad = new PinPad { FontSize = 40, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
			Grid.SetRow(pinpad, 0);
			ok = new Button { HorizontalOptions = LayoutOptions.End, BorderWidth = 0, BackgroundColor = Color.Transparent, Text = this.OkText, TextColor = ColorResources.FCLightBlue };
			Grid.SetRow(ok, 1);
			cancel = new Button { HorizontalOptions = LayoutOptions.Start, BorderWidth = 0, BackgroundColor = Color.Transparent, Text = this.CancelText, TextColor = ColorResources.FCLightBlue, IsVisible = false };
			Grid.SetRow(cancel, 1);
			// Spanning both rows lets the busy indicator overlay the pad and both buttons.
			Grid.SetRowSpan(busy, 2);
			var buttonsGrid = new Grid {
				Padding = new Thickness(10),
				RowDefinitions = new RowDefinitionCollection { new RowDefinition() { Height = GridLength.Star }, new RowDefinition() { Height = GridLength.Auto } },
				Children = { pinpad, ok, cancel, busy }
			};

			Grid.SetRow(buttonsGrid, 1);

			Content = new Grid { BackgroundColor = ColorResources.White, RowDefinitions = new RowDefinitionCollection { new RowDefinition() { Height = GridLength.Auto }, new RowDefinition() { Height = GridLength.Star } }, Children = { headerGrid, buttonsGrid } };
		}

		public BusyIndicator BusyIndicator {
			get { return busy; }
		}

		public string Title {
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public string OkText {
			get { return (string)GetValue(OkTextProperty); }
			set { SetValue(OkTextProperty, value); }
		}

		public ICommand OkCommand {
			get { return (ICommand)GetValue(OkCommandProperty); }
			set { SetValue(OkCommandProperty, value); }
		}

		public string CancelText {
			get { return (string)GetValue(CancelTextProperty); }
			set { SetValue(CancelTextProperty, value); }
		}

		public ICommand CancelCommand {
			get { return (ICommand)GetValue(CancelCommandProperty); }
			set { SetValue(CancelCommandProperty, value); }
		}

		public Task<string> WaitForPinEntry (bool cancelable)
		{
			var tcs = new TaskCompletionSource<string> ();
			// Each call replaces OkCommand, so only the task from the most recent call can
			// complete through the OK button.
			OkCommand = new SimpleCommand (async () => {
				if (string.IsNullOrEmpty (pinpad.Text)) {
					await MessageBox.ShowDialog ("No PIN Set.", "Problem");
					return;
				}
				// A three-digit entry such as 123 shows the message and keeps waiting, while 1234
				// completes the task. TrySetResult makes later taps harmless once the task is
				// done.
				if (pinpad.Text.Length >= 4)
					tcs.TrySetResult (pinpad.Text);
				else {
					await MessageBox.ShowDialog ("PIN must be 4 or more numbers in length.", "Problem");
				}
			}, true);

			// When cancelable is false, CancelCommand is left as it was. Cancelling makes an
			// awaiting caller receive a TaskCanceledException.
			if (cancelable)
				CancelCommand = new SimpleCommand (() => { tcs.TrySetCanceled (); }, true);

			return tcs.Task;
		}

		public Task<string> WaitForPin ()
		{
			var tcs = new TaskCompletionSource<string> ();
			OkCommand = new SimpleCommand (async () => {
                // Activity is recorded before any check, so even an empty submission counts as
                // user activity.
                InactivityHandler.LastActive = DateTime.Now;
				if (string.IsNullOrEmpty (pinpad.Text)) {
					await MessageBox.ShowDialog ("No PIN Set.", "Problem");
					return;
				}
                // The indicator stays up for the length of the server round trip.
                busy.IsBusy = true;
                var resp = await AuthService.Instance.CheckPin(pinpad.Text);
                busy.IsBusy = false;
                // A null response is treated as a server error, and the task stays pending so the
                // user can try again.
                if (resp != null)
                {
                    switch (resp.Payload)
                    {
                        case LoginResult.Success:
                            tcs.TrySetResult(pinpad.Text);
                            break;
                        // A locked account leaves the task incomplete and starts the password
                        // update flow instead.
                        case LoginResult.Locked:
                            await MessageBox.ShowDialog("Please update password now.", "Account Locked");
                            Authenticator.Shared.UpdatePasswordWithQuestion();
                            break;
                        case LoginResult.Failure:
                        // Failure and any unlisted result append the server's error text on a new
                        // line.
                        default:
                            await MessageBox.ShowDialog("PIN validation failed.\r\n" + resp.Error, "Problem");
                            break;
                    }
                }
                else
                {
                    await MessageBox.ShowDialog("Error at server. Please try again.", "Problem");
                }
            }, true);
			return tcs.Task;
		}
	}
}
