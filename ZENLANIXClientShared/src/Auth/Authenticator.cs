using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Controls;
using ZENLANIX.Client.Shared.Services;
using ZENLANIX.Client.Shared.ViewModels;
using ZENLANIX.Client.Shared.Views;
using ZENLANIX.Client.Shared.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net;

namespace ZENLANIX.Client.Shared.Auth
{
	/// <summary>
	/// Result of a server call. A new response counts as successful until Fill records a fault.
	/// </summary>
	public class ApiResponse<T>
	{
		public ApiResponse()
		{
			Success = true;
		}

		public ApiResponse(Exception ex)
        {
			Success = false;
			Fill(ex, null);
        }

		public T Payload { get; set; }
		public bool Success { get; set; }
		public Fault FaultInfo { get; set; }
		public string Error { get; set; }
		public HttpStatusCode? HttpStatus { get; set; }

        public void Fill(Exception e, string code)
        {
            Success = false;
            FaultInfo = new Fault { Code = code, Error = e, Message = e?.GetBaseException()?.Message };
            // When the exception is null or has no message, the error code becomes the error text.
            Error = FaultInfo.Message ?? code;

        }

		/// <summary>
		/// Carries the status, error and fault over to a response with a different payload type.
		/// </summary>
		public ApiResponse<U> ToResponse<U>(U newPayload)
		{
			return new ApiResponse<U>
			{
				Payload = newPayload,
				Success = Success,
				Error = Error,
				FaultInfo = FaultInfo,
				HttpStatus = HttpStatus
			};
		}
	}

	public class Authenticator
	{
		static Authenticator sAuth;

		LoginViewModel loginModel = null;

		public Authenticator()
        {
        }

		public Action SetMainPage { get; set; }

		/// <summary>
		/// Created lazily on first access. A setter lets the shared instance be replaced.
		/// </summary>
		public static Authenticator Shared
        {
			get
            {
                if (sAuth == null)
                {
					sAuth = new Authenticator();
                }
				return sAuth;
            }
			set
            {
				sAuth = value;
            }
        }

		public static Page CurrentPage
        {
            get => Application.Current.MainPage;
			set
            {
				// Skips the assignment when the page is already showing, so the same page is not
				// set as MainPage twice.
				if (value == CurrentPage)
					return;
                Application.Current.MainPage = value;
            }
        }

		public static DateTime LastActive { get; internal set; }

		Page GetEmptyPage()
        {
			return new ContentPage { Title = "Authenticate" };
		}
		
		public void AuthenticateAndStartInUIThread()
        {
			// Runs the flow on the UI thread because it replaces MainPage. The returned task is
			// not awaited.
			Device.BeginInvokeOnMainThread(() => Authenticate().Ignore());
        }
		
		public async Task Authenticate(Action onAuthenticated = null)
		{
			try
			{
				var sec = DependencyService.Get<IDeviceSecurity>();

				// Repeats until some path marks the device security as authenticated.
				while (!sec.IsAuthenticated)
				{
					if (SharedData.DeviceAuthToken == null)
					{
						// Must show login...
						await WaitForLogin();
						CurrentPage = new WaitPage { BusyMessage = "Checking PIN" };
						var pinQuery = await AuthService.Instance.HasPin();
						if (pinQuery.Success && !pinQuery.Payload)
						{
							// Must set PIN...
							await WaitForSetPin();
						}
					}
					if (!sec.IsAuthenticated)
					{
						// Must get PIN...
						if (sec.HasOSPin)
						{
							// We have an OS protected Auth Token... probably because the PIN was previously set... use that authenticate...
							var query = await AuthService.Instance.IsActive();
							if (query.Success)
							{
								sec.IsAuthenticated = true;
								continue;
							}
							// A failed check, even one the server answered with 200, ends the
							// device's sign-in.
							await MessageBox.ShowDialog("Couldn't validate user.", "Problem");
							// The restart happens only after the user has seen the dialog. The
							// recursive call then begins with no device token.
							AuthService.Instance.ForgotAuth(false);   // this will clear the device auth token
																 // The offline authenticate failed... delete the local account, and reauthenticate with the password...
							await Authenticate(onAuthenticated);
							// Returns so this outer call does not run the remaining steps again
							// after the recursive call has already done them.
							return;
						}
						CurrentPage = new WaitPage { BusyMessage = "Checking PIN" };
						var pinQuery = await AuthService.Instance.HasPin();
						if (pinQuery.Success) 
						{
							if (pinQuery.Payload)
							{
								await WaitForPin();
							}
							else
							{
								await WaitForLogin();
								await WaitForSetPin();
							}
						} 
						else
                        {
							// A non-200 status means the server did not vouch for this device. The
							// token is cleared and authentication starts over, which leads to the
							// login screen. With no answer (offline) the PIN is checked below.
							if (pinQuery.HttpStatus != null && pinQuery.HttpStatus != HttpStatusCode.OK)
                            {
								// The offline authenticate failed... delete the local account, and reauthenticate with the password...
								AuthService.Instance.ForgotAuth(false);   // this will clear the device auth token
								await Authenticate(onAuthenticated);
								return;
                            }
							await WaitForPin();
						}
					}
				}
				// Even after authenticating, a device without an OS-protected PIN must have a
				// server PIN. If the server reports none, the user sets one.
				if (!sec.HasOSPin)
                {
					CurrentPage = new WaitPage { BusyMessage = "Checking PIN" };
					var query = await AuthService.Instance.HasPin();
					if (query.Success && !query.Payload)
					{
						await WaitForSetPin();
					}
				}
				// A supplied callback takes the place of SetMainPage, so only one of the two runs.
				if (onAuthenticated != null)
				{
					onAuthenticated();
					return;
				}

                if (SetMainPage != null)
                    SetMainPage();
            }
			catch (Exception e)
			{
				await MessageBox.ShowDialog(e.Message, "Problem");
			}

		}
		
		public async Task WaitForPinModal()
        {
			var page = new PinPage();
			page.BlockBackButton = true;
			// Shown modally with back navigation blocked, then popped once a PIN has been entered.
			await CurrentPage.Navigation.PushModalAsync(page);
			await page.WaitForPin();
			await CurrentPage.Navigation.PopModalAsync();
		}

		public Task WaitForPin()
		{
			var page = new PinPage();
			CurrentPage = page;
			return page.WaitForPin();
		}

		public async Task WaitForSetPin(string oldPin = null)
        {
			var newPin = await WaitForSetPinOnce("Enter new PIN");
			// Null means the user cancelled, and the PIN is then left unchanged.
			if (newPin == null)
				return;
			var confirm = await WaitForSetPinOnce("Confirm new PIN");
			if (confirm == null)
				return;
            if (newPin != confirm)
            {
				await MessageBox.ShowDialog("New Pin and Confirm PIN are different!", "Problem");
				// A mismatch restarts both entries from the beginning.
				await WaitForSetPin(oldPin);
				return;
            }
            // This works because WaitForSetPinOnce has just made a PinPage the current page.
            var page = (PinPage)CurrentPage;
            ApiResponse<bool> result;
            try
			{
				page.BusyIndicator.IsBusy = true;
				page.BusyIndicator.BusyMessage = "Updating PIN";
				result = await AuthService.Instance.UpdatePin(oldPin, newPin);
			}
			finally
            {
				page.BusyIndicator.IsBusy = false;
            }
			if (!result.Payload)
			{
				await MessageBox.ShowDialog("Failed to update PIN.\r\n" + result?.Error, "Problem");
			}
		}

		async Task<string> WaitForSetPinOnce(string title)
		{
            var page = new PinPage {
				Title = title
			};
            CurrentPage = page;
			var pinEntry = page.WaitForPinEntry(false);
			// Waiting on the continuation rather than the task means a cancelled PIN entry does
			// not throw here. It is turned into a null result below.
			await pinEntry.ContinueWith((x) => { });
			if (pinEntry.IsCanceled)
				return null;
			return pinEntry.Result;
		}
    
		public async Task WaitForUpdatePin()
        {
			var oldPin = await WaitForSetPinOnce("Enter Old PIN");
			if (oldPin == null)
				return;
			await WaitForSetPin(oldPin);
		}

		public async Task WaitForLogin()
		{
			try
			{
				// A login already in progress is shared, so a second caller waits on the same view
				// model instead of opening another login page.
				if (loginModel != null)
				{
					await loginModel.WaitForLogin;
					return;
				}

				loginModel = new LoginViewModel();
				var page = new LoginPage { BindingContext = loginModel };

				CurrentPage = new NavigationPage(page)
				{
					BarTextColor = ColorResources.White,
					BarBackgroundColor = ColorResources.FCBlue,

				};

				await loginModel.WaitForLogin;
			}
			catch (Exception)
			{
			}
			finally
			{
				// Cleared in every outcome, so the next call builds a fresh login page and view
				// model.
				loginModel = null;
			}
		}

		public void UpdatePasswordWithQuestion()
		{
			CurrentPage = CreatePasswordResetWithQuestionPage();
		}

		public static PasswordResetPage CreatePasswordResetPage()
        {
			return new PasswordResetPage { BindingContext = new PasswordResetViewModel() };
		}

		public static PasswordResetWithQuestionsPage CreatePasswordResetWithQuestionPage()
		{
			return new PasswordResetWithQuestionsPage { BindingContext = new PasswordResetWithQuestionsModel() };
		}
	}
}
