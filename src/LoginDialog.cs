/*
 * Provides a WPF control for logging in to, or registering with, a remote license service, and
 * copies the returned account data into DeploymentManager.Instance. The static constructor
 * registers the editable properties and the validation rules for the LoginDialog context.
 * UserLoginProperties and UserRegistrationProperties expose those properties to the control.
 * OnCanLogin and OnCanRegister gate the two commands. OnLogin posts XML asynchronously and
 * OnProcessLogin parses the reply, while OnRegister posts synchronously inside DoAsync and turns a
 * rejection into a message. UserName and User live on DeploymentManager, so edits here change
 * shared state, and MultiCultureDataToStringProcessor picks a language-specific column when
 * reading data rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using System.Xml;
using System.Net;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.WPF;
using AstraSW.Data;
using AstraSW.Data.WPF;
using AstraSW.UI.WPF;
using BuildingDesign.Properties;
using Metadata = AstraSW.Common.Metadata;

namespace BuildingDesign
{
	public class LoginDialog : NotifyPropertyChangeControl
	{
		public static readonly IProperty UserNameProperty;
		public static readonly IProperty PasswordProperty;
		public static readonly IProperty Password2Property;
		public static readonly IProperty UserProperty;

		private string _password;
		private string _password2;
		private bool _closeParentWindowOnLogin;

		static LoginDialog()
		{
			// Points the default style key at this type, so WPF looks up a theme style keyed by
			// LoginDialog instead of the base control's style.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LoginDialog), new FrameworkPropertyMetadata(typeof(LoginDialog)));

			UserNameProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<LoginDialog>(nameof(UserName), true);
			Metadata.Name[UserNameProperty.Metadata] = Properties.Resources.UserName;
			AstraSW.Common.WPF.Metadata.ValidationRule[UserNameProperty.Metadata] = StringValidationRule.NonEmptyStringValidation;

			// One editor template serves both password fields. Its binding rejects empty input,
			// and the PasswordEditor gets EncryptString as its hash function, so Password and
			// Password2 receive that function's output, not the typed text.
			var passwordBinding = ValueControl.CreateAssigningEditorBinding(null, null);
			passwordBinding.ValidationRules.Add(StringValidationRule.NonEmptyStringValidation);

			var passwordDataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<PasswordEditor>(PasswordEditor.PasswordProperty, passwordBinding);
			passwordDataTemplate.VisualTree.SetValue(StyleProperty, AstraSW.UI.WPF.StyleHelper.ValidationErrorStyle);
			passwordDataTemplate.VisualTree.SetValue(PasswordEditor.HashFunctionProperty, new Func<string, string>(DeploymentManager.Instance.EncryptString));

			PasswordProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<LoginDialog>(nameof(Password), true);
			Metadata.Name[PasswordProperty.Metadata] = Properties.Resources.Password;
			AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[PasswordProperty.Metadata] = passwordDataTemplate;

			Password2Property = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<LoginDialog>(nameof(Password2), true);
			Metadata.Name[Password2Property.Metadata] = Properties.Resources.Password2;
			AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[Password2Property.Metadata] = passwordDataTemplate;

			UserProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<LoginDialog>(nameof(User), true);
			// The rules below apply only in the LoginDialog context. Email contact values get
			// email validation and untyped contact values must be non-empty. The rule for VAT
			// numbers and web sites is set to null, and the city, street, zip code and company
			// name must be non-empty.
			AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(StringContact.ValueProperty.Metadata, EmailValidationRule.Instance, typeof(Email), nameof(LoginDialog));
			AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(StringContact.ValueProperty.Metadata, StringValidationRule.NonEmptyStringValidation, null, nameof(LoginDialog));
			AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(StringContact.ValueProperty.Metadata, (ValidationRule)null, typeof(VATRegistrationNumber), nameof(LoginDialog));
			AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(StringContact.ValueProperty.Metadata, (ValidationRule)null, typeof(WebSite), nameof(LoginDialog));
			AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(Address.CityProperty.Metadata, MultiCultureStringValidationRule.NonEmptyValueValidation, null, nameof(LoginDialog));
			AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(Address.StreetProperty.Metadata, MultiCultureStringValidationRule.NonEmptyValueValidation, null, nameof(LoginDialog));
			AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(Address.ZipCodeProperty.Metadata, StringValidationRule.NonEmptyStringValidation, null, nameof(LoginDialog));
			AstraSW.Common.WPF.Metadata.ValidationRule.SetValue(Company.NameProperty.Metadata, MultiCultureStringValidationRule.NonEmptyValueValidation, null, nameof(LoginDialog));
			// Disables the contact person in this context; OnRegister still sends its given name
			// when ContactPerson is set.
			Metadata.IsEnabled.SetValue(Company.ContactPersonProperty.Metadata, false, null, nameof(LoginDialog));
		}

		public LoginDialog()
		{
			// Each command is enabled only while its CanExecute handler finds the required fields
			// filled.
			CommandBindings.Add(new CommandBinding(CommandHelper.LoginCommand, OnLogin, OnCanLogin));
			CommandBindings.Add(new CommandBinding(CommandHelper.RegisterCommand, OnRegister, OnCanRegister));

			AstraSW.UI.WPF.UserSettings.Helper.SetControlPath(this, nameof(LoginDialog));

			// On load, focus moves to a TextBoxWithDefaultValue inside this control.
			Loaded += (s, e) => { AstraSW.UI.WPF.Helper.FocusChild<TextBoxWithDefaultValue>(s as DependencyObject); };
		}

		/// <summary>
		/// With true, a successful login or a valid registration closes the containing window (see
		/// TryCloseWindow).
		/// </summary>
		public LoginDialog(bool closeParentWindowOnLogin) : this()
		{
			_closeParentWindowOnLogin = closeParentWindowOnLogin;
		}

		public string UserName
		{
			// The name is kept on DeploymentManager.Instance rather than in a field, so it is
			// shared state. SetValue gets whether the value changed, the new and old values, and
			// the assignment to run.
			get { return DeploymentManager.Instance.UserName; }
			set { SetValue(nameof(UserName), value != UserName, value, UserName, () => DeploymentManager.Instance.UserName = value); }
		}

		public string Password
		{
			get { return _password; }
			// Holds the value produced by the editor's hash function rather than the typed
			// password.
			set { SetValue(nameof(Password), value != _password, value, _password, () => _password = value); }
		}

		public string Password2
		{
			get { return _password2; }
			set { SetValue(nameof(Password2), value != _password2, value, _password2, () => _password2 = value); }
		}

		/// <summary>
		/// Read-only; registration editors change the shared company object through sub-properties
		/// of UserProperty.
		/// </summary>
		public Company User
		{
			get { return DeploymentManager.Instance.User; }
		}

		/// <summary>
		/// Login needs only the name and password; the registration set adds the confirmation field
		/// and the company fields.
		/// </summary>
		public IEnumerable<IProperty> UserLoginProperties
		{
			get
			{
				yield return UserNameProperty;
				yield return PasswordProperty;
			}
		}

		public IEnumerable<IProperty> UserRegistrationProperties
		{
			get
			{
				yield return UserNameProperty;
				yield return PasswordProperty;
				yield return Password2Property;

				// Each property the company exposes becomes a sub-property of UserProperty, so an
				// editor bound to it writes into DeploymentManager.Instance.User.
				foreach (var property in User.AvailableProperties)
					yield return AstraSW.Common.PropertyDefinitions.Helper.SubProperty(UserProperty, property);
			}
		}

		/// <summary>
		/// Takes object so that non-string values such as User.Email are escaped through
		/// ToString(). Null stays null, which interpolation renders as empty. For example,
		/// "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c".
		/// </summary>
		private static string EscapeXml(object value)
		{
			return value == null ? null : SecurityElement.Escape(value.ToString());
		}

		private void OnCanLogin(object sender, CanExecuteRoutedEventArgs e)
		{
			// Reads the name from DeploymentManager, the same store the UserName property uses.
			e.CanExecute = !string.IsNullOrEmpty(DeploymentManager.Instance.UserName) && !string.IsNullOrEmpty(Password);
		}

		private void OnLogin(object sender, ExecutedRoutedEventArgs e)
		{
			// The wait cursor is not disposed here. It travels as the upload's user state and
			// OnProcessLogin releases it, so it stays while the request is pending.
			var cursor = new MouseCursor(Cursors.Wait);

			// Upload data to the website using POST method.
			using (var client = new WebClient())
			{
				client.Headers.Add(HttpRequestHeader.UserAgent, Helper.WebClientIdentifier);
				client.Headers.Add(HttpRequestHeader.ContentType, "text/xml");
				client.Headers.Add(HttpRequestHeader.Accept, "text/xml");

				// DecryptString turns the stored editor value back into text before it is escaped
				// and sent.
				var xml = $"<data><username>{EscapeXml(UserName)}</username><password>{EscapeXml(DeploymentManager.Instance.DecryptString(Password))}</password></data>";

				// The handler is attached before the upload starts so the completion cannot be
				// missed, and it detaches itself.
				client.UploadDataCompleted += OnProcessLogin;
				client.UploadDataAsync(new Uri("https://licenses.example/licenses/user/login"), "POST", Encoding.UTF8.GetBytes(xml), cursor);
			}
		}

		private void OnProcessLogin(object sender, UploadDataCompletedEventArgs e)
		{
			(sender as WebClient).UploadDataCompleted -= OnProcessLogin;
			(e.UserState as MouseCursor).Dispose();

			// Network errors and cancellation both show the generic login failure message.
			if (e.Error != null || e.Cancelled)
			{
				MessageBox.Show(Properties.Resources.LoginFailed, Properties.Resources.Login, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			else
			{
				using (var stringReader = new StringReader(Encoding.UTF8.GetString(e.Result)))
				{
					XmlDocument doc = new XmlDocument();
					// A null resolver stops the parser from fetching any external DTD or entity
					// that the response references.
					doc.XmlResolver = null;
					try
					{
						doc.Load(stringReader);
					}
					catch (XmlException)
					{
						MessageBox.Show(Properties.Resources.LoginFailed, Properties.Resources.Login, MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}

					var sessionIdNode = doc.SelectSingleNode("/result/sessid");
					var userNameNode = doc.SelectSingleNode("/result/user/name");

					if (sessionIdNode == null || userNameNode == null)
						return;

					// The returned name must match the entered one ignoring case; for example,
					// "Alice" against "alice" passes. Otherwise the login is rejected even though
					// a session id came back.
					if (!string.Equals(userNameNode.InnerText, UserName, StringComparison.OrdinalIgnoreCase))
					{
						MessageBox.Show(Properties.Resources.LoginFailed, Properties.Resources.Login, MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}

					// Credentials are stored only after the server confirms the name, and the
					// password is kept in its hashed editor form.
					DeploymentManager.Instance.UserName = UserName;
					DeploymentManager.Instance.UserPassword = Password;

                    // Set user data
                    var userAddressNode = doc.SelectSingleNode("/result/user/field_address/und");
                    // Only the first child of the address node is read. Locality, thoroughfare and
                    // organisation name overwrite the user only when non-empty, while postal_code
                    // is copied even when empty.
                    if (userAddressNode != null && userAddressNode.ChildNodes.Count > 0)
                    {
                        var childNode = userAddressNode.FirstChild;

                        foreach (XmlNode node in childNode.ChildNodes)
                        {
                            if (node.Name == "locality" && !string.IsNullOrEmpty(node.InnerText))
                                DeploymentManager.Instance.User.Address.City = node.InnerText.Invariant();
                            else if (node.Name == "postal_code")
                                DeploymentManager.Instance.User.Address.ZipCode = node.InnerText;
                            else if (node.Name == "thoroughfare" && !string.IsNullOrEmpty(node.InnerText))
                                DeploymentManager.Instance.User.Address.Street = node.InnerText.Invariant();
                            else if (node.Name == "organisation_name" && !string.IsNullOrEmpty(node.InnerText))
                                DeploymentManager.Instance.User.Name = node.InnerText.Invariant();
                        }
                    }

					// Each optional field replaces the user's value with a new object only when
					// its node exists; absent nodes leave existing values as they are.
					var phoneNode = doc.SelectSingleNode("/result/user/field_phone/und/item/value");
					if (phoneNode != null)
						DeploymentManager.Instance.User.PhoneNumber = new PhoneNumber() { Value = phoneNode.InnerText };

					var vatNode = doc.SelectSingleNode("/result/user/field_vat/und/item/value");
					if (vatNode != null)
						DeploymentManager.Instance.User.VATRegistrationNumber = new VATRegistrationNumber() { Value = vatNode.InnerText };

					var companyNode = doc.SelectSingleNode("/result/user/field_company_id/und/item/value");
					if (companyNode != null)
						DeploymentManager.Instance.User.CompanyRegistrationNumber = new CompanyRegistrationNumber() { Value = companyNode.InnerText };

					var emailNode = doc.SelectSingleNode("/result/user/mail");
					if (emailNode != null)
						DeploymentManager.Instance.User.Email = new Email() { Value = emailNode.InnerText };


					// The window closes only after all user data is copied, and only if the dialog
					// was created to close its parent.
					TryCloseWindow();
				}
			}
		}

		private void OnCanRegister(object sender, CanExecuteRoutedEventArgs e)
		{
			var user = DeploymentManager.Instance.User;
			// Registration also needs the two password entries to be equal as stored, plus a
			// non-empty company name, city, street, zip code and email. Phone, VAT and company
			// numbers are optional.
			e.CanExecute = !string.IsNullOrEmpty(DeploymentManager.Instance.UserName)
				&& !string.IsNullOrEmpty(Password)
				&& Password == Password2
				&& !string.IsNullOrEmpty(user.Name.CurrentOrDefault())
				&& !string.IsNullOrEmpty(user.Address.City.CurrentOrDefault())
				&& !string.IsNullOrEmpty(user.Address.Street.CurrentOrDefault())
				&& !string.IsNullOrEmpty(user.Address.ZipCode)
				&& !string.IsNullOrEmpty(user.Email.Value);
		}

		private void OnRegister(object sender, ExecutedRoutedEventArgs e)
		{
			string errorMessage = null;

			// The wait cursor covers the whole DoAsync call, which returns the lambda's string:
			// null means success, and anything else is the message to show.
			using (new MouseCursor(Cursors.Wait))
			{
				errorMessage = AstraSW.Data.WPF.Helper.DoAsync<string, AutoCenterWindow>(() =>
				{
					using (var client = new WebClient())
					{
						var authInfo = Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:REGISTRATION_PASSWORD_PLACEHOLDER"));
                        // Unlike login, registration goes through the proxy configured on
                        // DeploymentManager.
                        client.Proxy = DeploymentManager.Instance.Proxy;
                        client.Headers.Add(HttpRequestHeader.UserAgent, Helper.WebClientIdentifier);
						client.Headers.Add(HttpRequestHeader.ContentType, "text/xml");
						client.Headers.Add(HttpRequestHeader.Accept, "text/xml");
						client.Headers.Add(HttpRequestHeader.Authorization, "Basic " + authInfo);

						// Every interpolated value passes through EscapeXml, so characters such as
						// < and & are sent as entities. The empty address elements are sent as
						// fixed placeholders.
						var xml =
							$@"<data>
                    <name>{EscapeXml(UserName)}</name>
                    <mail>{EscapeXml(User.Email)}</mail>
                    <pass>{EscapeXml(DeploymentManager.Instance.DecryptString(Password))}</pass>
                    <field_vat>
                        <und is_array=""true"">
                            <item>
                                <value>{EscapeXml(User.VATRegistrationNumber.Value)}</value>
                            </item>
                        </und>
                    </field_vat>
                    <field_company_id>
                        <und is_array=""true"">
                            <item>
                                <value>{EscapeXml(User.CompanyRegistrationNumber.Value)}</value>
                            </item>
                        </und>
                    </field_company_id>
                    <field_phone>
                        <und is_array=""true"">
                            <item>
                                <value>{EscapeXml(User.PhoneNumber.Value)}</value>
                            </item>
                        </und>
                    </field_phone>
                    <field_address>
                        <und is_array=""true"">
                            <item>
                                <country>CZ</country>
                                <administrative_area />
                                <sub_administrative_area />
                                <locality>{EscapeXml(User.Address.City.CurrentOrDefault())}</locality>
                                <dependent_locality />
                                <postal_code>{EscapeXml(User.Address.ZipCode)}</postal_code>
                                <thoroughfare>{EscapeXml(User.Address.Street.CurrentOrDefault())}</thoroughfare>
                                <premise />
                                <sub_premise />
                                <organisation_name>{EscapeXml(User.Name.CurrentOrDefault())}</organisation_name>
                                <name_line>{EscapeXml(User.ContactPerson != null ? User.ContactPerson.GivenName : string.Empty)}</name_line>
                                <first_name />
                                <last_name />
                                <data />
                            </item>
                        </und>
                    </field_address>
                </data>";

						try
						{
							// Synchronous upload; any response that does not raise WebException
							// counts as success.
							client.UploadData(new Uri("https://licenses.example/licenses/user"), "POST", Encoding.UTF8.GetBytes(xml));
						}
						catch (WebException ex)
						{
							var message = Properties.Resources.RegistrationFailed;

							// Only a 406 response is parsed for field messages; other failures
							// keep the generic text.
							if (ex.Response is HttpWebResponse && (ex.Response as HttpWebResponse).StatusCode == HttpStatusCode.NotAcceptable)
							{
								// If the error body is missing or not valid XML, the exception is
								// swallowed, and the generic message is returned with any lines
								// already added.
								try
								{
									using (var responseReader = new StreamReader(ex.Response.GetResponseStream()))
									{
										XmlDocument doc = new XmlDocument();
										doc.XmlResolver = null;
										doc.Load(responseReader);

										var validationMessages = doc.SelectSingleNode("/result/form_errors");
										if (validationMessages != null && validationMessages.ChildNodes.Count > 0)
										{
											message += Environment.NewLine;

											foreach (XmlNode node in validationMessages.ChildNodes)
											{
												// The lazy pattern strips each tag on its own; for
												// example, "<em>Name</em> is required" becomes "Name
												// is required".
												string messageWithoutMarkup = System.Text.RegularExpressions.Regex.Replace(node.InnerText, @"<.*?>", string.Empty);
												message += Environment.NewLine + "- " + messageWithoutMarkup;
											}
										}
									}
								}
								catch
								{ }
							}

							return message;
						}
					}

					// Reaching this line means the upload raised no WebException.
					return null;
				}, 0, Properties.Resources.Registration, (DataTemplate)Application.Current.FindResource(new ComponentResourceKey(typeof(LoginDialog), "RegistrationContentTemplate")));
			}

			if (string.IsNullOrEmpty(errorMessage))
			{
				MessageBox.Show(Properties.Resources.RegistrationSucceded);
				DeploymentManager.Instance.UserName = UserName;
				DeploymentManager.Instance.UserPassword = Password;
            }
			else
			{
				MessageBox.Show(errorMessage, Properties.Resources.Registration, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // This check runs after either outcome, so the window closes whenever
            // DeploymentManager reports valid user data, whether or not this registration
            // succeeded.
            if (DeploymentManager.Instance.UserDataValid)
            {
                TryCloseWindow();
            }
        }

		private void TryCloseWindow()
		{
			// Does nothing unless the dialog was built with closeParentWindowOnLogin set to true,
			// and does nothing when no parent Window is found.
			if (_closeParentWindowOnLogin)
			{
				// Try to close parent window when login was succeded.
				Window parentWindow = AstraSW.UI.WPF.Helper.FindParent<Window>(this, false);
				if (parentWindow != null)
					parentWindow.Close();
            }

        }
    }



    /// <summary>
    /// Return string value of multi culture content in specific data row acording to current culture.
    /// </summary>
    public class MultiCultureDataToStringProcessor<T> : AstraSW.Data.DataSets.PropertyDataSetProcessor<T> where T : new()
    {
        protected override object ReadData(System.Data.DataRow row)
        {
            // The language suffix comes from the thread's formatting culture, not
            // CurrentUICulture.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            string val;

            try
            {
                // For a column Name under a German culture, this looks for Name-de and falls back
                // to Name when the table lacks it. A non-string cell gives null through the as
                // cast.
                string cultureColumnName = ColumnName + "-" + culture.TwoLetterISOLanguageName;

                if (row.Table.Columns.Contains(cultureColumnName))
                    val = row[cultureColumnName] as string;
                else
                    val = row[ColumnName] as string;
            }
            catch
            {
                // Any failure while reading the row, such as a missing base column, yields an
                // empty string instead of an exception.
                val = string.Empty;
            }

            return val;
        }
    }
}
