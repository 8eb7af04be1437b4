/*
 * Drives a plugin purchase wizard that sends a purchase request by email. PurchaseWizardData picks
 * its first page: a login page while the deployment user data is invalid, otherwise the purchase
 * page. The login page swaps itself for the purchase page once that data becomes valid. The Wizard
 * control's Purchase command moves to a sending page, which emails the request and retries on
 * failure. A successful send calls the plugin's OnPurchased.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AstraSW.UI.WPF;
using AstraSW.UI.WPF.Wizard;
using BuildingDesign.Properties;
using AstraSW.Common;
using AstraSW.DesignCenter;
using AstraSW.Data.WPF;
using AstraSW.Common.WPF;
using AstraSW.Common.Contexts;
using AstraSW.Common.Collections;
using static AstraSW.Common.WPF.Metadata;
using static AstraSW.Common.Metadata;
using AstraSW.Data;

namespace BuildingDesign.Plugin.PurchaseWizard
{
	public class PurchaseWizardData : WizardDataBase
	{
		#region constructors
		/// <summary>
		/// The plugin is checked for null before any page is built, because later pages read its Id
		/// for the price and pass it to the email text builder.
		/// </summary>
		public PurchaseWizardData(IPlugin plugin)
		{
			ValidationHelper.ValidateNonNullArgument(plugin, "Plugin");

			_plugin = plugin;

			if (DeploymentManager.Instance.UserDataValid == false)
				Pages.Add(new UserLoginPageData(this));
			else
				Pages.Add(new PurchasePageData(this));

			Pages.CurrentIndex = 0;
		}
		#endregion

		#region plugin
		IPlugin _plugin;
		public IPlugin Plugin
		{
			get
			{
				return _plugin;
			}
		}
		#endregion

		#region Result
		/// <summary>
		/// The wizard yields no result object; its effect is the OnPurchased call made by the
		/// sending page.
		/// </summary>
		public override object Result
		{
			get
			{
				return null;
			}
		}
		#endregion

		#region UserLoginPageData
		/// <summary>
		/// Stays subscribed to UserDataValid changes on the deployment manager through a weak
		/// listener, so the manager does not keep the page alive.
		/// </summary>
		public class UserLoginPageData : WizardDataBase.SubDataBase<PurchaseWizardData>, IWeakEventListener
		{
			#region constructors
			public UserLoginPageData(PurchaseWizardData parentData)
				: base(parentData)
			{
				PropertyChangedEventManager.AddListener(DeploymentManager.Instance, this, "UserDataValid");
			}

			/// <summary>
			/// Any UserDataValid change arrives here, but only a change to true acts. It
			/// unsubscribes first so the swap happens once, then replaces all pages with a single
			/// purchase page. It returns true in every case to tell the weak event manager the
			/// event was handled.
			/// </summary>
			public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
			{
				if (DeploymentManager.Instance.UserDataValid == true)
				{
					PropertyChangedEventManager.RemoveListener(DeploymentManager.Instance, this, "UserDataValid");
					ParentData.Pages.Clear();
					ParentData.Pages.Add(new PurchasePageData(ParentData));
				}

				return true;
			}
			#endregion
		}
		#endregion

		#region PurchasePageData
		public class PurchasePageData : WizardDataBase.SubDataBase<PurchaseWizardData>
		{
			/// <summary>
			/// Runs once, before the first purchase page is used, and registers field rules under
			/// the InvoicePropertiesControl context. E-mail, company registration number, company
			/// name, city, street and zip code must be filled. VAT number and web site get a null
			/// rule. Contact person, web site and phone number are shown disabled.
			/// </summary>
			static PurchasePageData()
			{
				AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(StringContact.ValueProperty.Metadata, EmailValidationRule.Instance, typeof(Email), "InvoicePropertiesControl");
				AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(StringContact.ValueProperty.Metadata, StringValidationRule.NonEmptyStringValidation, typeof(CompanyRegistrationNumber), "InvoicePropertiesControl");
				AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(StringContact.ValueProperty.Metadata, null, typeof(VATRegistrationNumber), "InvoicePropertiesControl");
				AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(StringContact.ValueProperty.Metadata, null, typeof(WebSite), "InvoicePropertiesControl");

				AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(Address.CityProperty.Metadata, MultiCultureStringValidationRule.NonEmptyValueValidation, null, "InvoicePropertiesControl");
				AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(Address.StreetProperty.Metadata, MultiCultureStringValidationRule.NonEmptyValueValidation, null, "InvoicePropertiesControl");
				AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(Address.ZipCodeProperty.Metadata, StringValidationRule.NonEmptyStringValidation, null, "InvoicePropertiesControl");

				AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(Company.NameProperty.Metadata, MultiCultureStringValidationRule.NonEmptyValueValidation, null, "InvoicePropertiesControl");

				IsEnabled.SetValue(Company.ContactPersonProperty.Metadata, false, null, "InvoicePropertiesControl");
				IsEnabled.SetValue(Company.WebSiteProperty.Metadata, false, null, "InvoicePropertiesControl");
				IsEnabled.SetValue(Company.PhoneNumberProperty.Metadata, false, null, "InvoicePropertiesControl");
			}

			public PurchasePageData(PurchaseWizardData parentData)
				: base(parentData)
			{
			}

			/// <summary>
			/// A null price gives the price-on-request text. Otherwise it formats value and
			/// currency shortcut, so a value of 49 with shortcut EUR gives "49 EUR".
			/// </summary>
			public string PriceText
			{
				get
				{
					AstraSW.Common.Prices.IPrice price = DeploymentManager.Instance.GetPrice(ParentData.Plugin.Id);

					if (price == null)
						return BuildingDesign.Properties.Resources.PriceOnRequest;

					return string.Format("{0} {1}", price.Value, price.Currency.Shortcut);
				}
			}

			/// <summary>
			/// Reuses a sending page already in the page list, so repeated purchases do not stack
			/// pages. It makes that page current before sending, so the page's State changes are
			/// visible while the send runs.
			/// </summary>
			public void MoveToSendEmailPage()
			{
				SendingEmailPageData page = ParentData.Pages.FirstOrDefault(p => p is SendingEmailPageData) as SendingEmailPageData;

				if (page == null)
				{
					page = new SendingEmailPageData(this);
					ParentData.Pages.Add(page);
				}

				ParentData.Pages.Current = page;

				page.CreateAndSendEmail();
			}
		}
		#endregion

		#region SendingEmailPageData
		public class SendingEmailPageData : WizardDataBase.SubDataBase<PurchaseWizardData>
		{
			#region constructors
			public SendingEmailPageData(PurchasePageData purchasePageData)
				: base(purchasePageData.ParentData)
			{
			}
			#endregion

			#region State
			private EmailSendingState _state;
			public EmailSendingState State
			{
				get
				{
					return _state;
				}

				set
				{
					// A change notification is requested only when the value differs, and
					// DoOnPropertyChanged relies on that notification.
					SetValue("State", _state != value, value, _state, () => { _state = value; }, true);
				}
			}
			#endregion

			private string _emailText;
			private int _sendTryOuts;
			/// <summary>
			/// Builds the email text once and resets the retry counter to 3 before the first
			/// attempt. The text is kept so retries and the clipboard copy use the same content.
			/// </summary>
			public void CreateAndSendEmail()
			{
				_emailText = DeploymentManager.Instance.CreatePurchasePluginEmailText(ParentData.Plugin);
				_sendTryOuts = 3;
				SendEmail();
			}

			public void CopyEmailToClipBoard()
			{
				BuildingDesign.Project.Helper.SetClipboardData(DataFormats.UnicodeText, _emailText);
			}
			/// <summary>
			/// Reports the purchase to the plugin after the base notification, whenever a State
			/// change lands on Succeded.
			/// </summary>
			protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
			{
				base.DoOnPropertyChanged(propertyName, newValue, oldValue);
				if (propertyName == "State" && State == EmailSendingState.Succeded)
					ParentData.Plugin.OnPurchased();
			}
			/// <summary>
			/// Each attempt builds a new SMTP client and subscribes the completion handler before
			/// sending. The message is passed as the async user state so the handler can reach and
			/// dispose it.
			/// </summary>
			private void SendEmail()
			{
				User user = DeploymentManager.Instance.User;
				string mailTo = AppInitialization<MainPage, BuildingDesignInitialization>.Instance.BradazaEmailAdress;
				string mailFrom = user.Email.Value;
				string mailHeader = Resources.PurchasePluginEmailHeader;

				var smtpClient = new System.Net.Mail.SmtpClient()
				{
					Port = 25,
					Host = "mail.example",
					EnableSsl = true,
					DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network,
					UseDefaultCredentials = false,
					Credentials = new System.Net.NetworkCredential("orders@mail.example", "<smtp-password>")
				};

				smtpClient.SendCompleted += OnEmailSendCompleted;

				State = EmailSendingState.Sending;
				System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage("orders@mail.example", mailTo, mailHeader, _emailText);

				try
				{
					smtpClient.SendAsync(message, message);
				}
				catch
				{
					smtpClient.SendCompleted -= OnEmailSendCompleted;
					smtpClient.Dispose();
					State = EmailSendingState.Failed;
				}
			}

			/// <summary>
			/// Disposes the client from this attempt before deciding what to do next.
			/// </summary>
			private void OnEmailSendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
			{
				System.Net.Mail.SmtpClient smptClient = sender as System.Net.Mail.SmtpClient;
				smptClient.SendCompleted -= OnEmailSendCompleted;
				smptClient.Dispose();

				System.Net.Mail.MailMessage message = e.UserState as System.Net.Mail.MailMessage;
				if (e.Error != null)
				{
					string errstr = e.Error.Message;
					// Errors naming these status codes or the sender address are treated as a bad
					// user email. The wizard shows a message, steps back, and returns without
					// retrying.
					if (errstr.Contains("5.5.4") || errstr.Contains("5.7.1") || (message.Sender != null && errstr.Contains(message.Sender.Address)))
					{
						MessageBox.Show(Resources.UserEmailInvalid);
						ParentData.GoBack();
						message.Dispose();
						return;
					}
					else
						if (_sendTryOuts-- > 0)
							SendEmail();
						else
							State = EmailSendingState.Failed;
				}
				else
					State = EmailSendingState.Succeded;

				message.Dispose();
			}
		}
		#endregion
	}

	public class Wizard : AstraSW.UI.WPF.Wizard.Wizard
	{
		public static readonly RoutedUICommandEx PurchaseCommand = new RoutedUICommandEx(BuildingDesign.Properties.Resources.Purchase, null, "Purchase", typeof(Wizard));

		/// <summary>
		/// Binds the Purchase command so buttons in the page templates can reach OnPurchase and
		/// OnCanPurchase.
		/// </summary>
		public Wizard()
		{
			this.WizardControlTemplate = null;
			CommandBindings.Add(new CommandBinding(PurchaseCommand, OnPurchase, OnCanPurchase));
		}

		/// <summary>
		/// Enables purchase only on the purchase page, and only when the user's name, city, street,
		/// zip code, email and company registration number are non-empty. When a delivery address
		/// is used, its city, street and zip code must be filled as well.
		/// </summary>
		private void OnCanPurchase(object sender, CanExecuteRoutedEventArgs e)
		{
			User user = DeploymentManager.Instance.User;

			e.CanExecute = ((Data.Current is PurchaseWizardData.PurchasePageData) &&
				!string.IsNullOrEmpty(user.Name.CurrentOrDefault()) &&
				!string.IsNullOrEmpty(user.Address.City.CurrentOrDefault()) &&
				!string.IsNullOrEmpty(user.Address.Street.CurrentOrDefault()) &&
				!string.IsNullOrEmpty(user.Address.ZipCode) &&
				!string.IsNullOrEmpty(user.Email.Value) &&
				!string.IsNullOrEmpty(user.CompanyRegistrationNumber.Value));

			if (e.CanExecute && user.UseDeliveryAddress)
				e.CanExecute = (!string.IsNullOrEmpty(user.DeliveryAddress.City.CurrentOrDefault()) &&
					!string.IsNullOrEmpty(user.DeliveryAddress.Street.CurrentOrDefault()) &&
					!string.IsNullOrEmpty(user.DeliveryAddress.ZipCode));
		}

		/// <summary>
		/// Casts without a check; it depends on CanExecute having confirmed that the current page
		/// is a PurchasePageData.
		/// </summary>
		private void OnPurchase(object sender, ExecutedRoutedEventArgs e)
		{
			PurchaseWizardData.PurchasePageData purchasePage = Data.Current as PurchaseWizardData.PurchasePageData;
			purchasePage.MoveToSendEmailPage();
		}
	}
}
