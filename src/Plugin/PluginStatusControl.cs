/*
 * Shows a plugin's licensing state inside a WPF control, with buttons for the actions that state
 * allows. The content is rebuilt by UpdateContent when the template is applied, when the Plugin
 * property changes, and when weak property-change events arrive from the plugin or from
 * DeploymentManager. UpdateContent looks up a Border from the template, clears it and fills it
 * according to the plugin's State. Each button carries a routed command that bubbles up to the
 * bindings this control registers, and those bindings run the handlers. The _registrationKeyWindow
 * field connects the key-entry dialog to ReceiveWeakEvent, which can close that dialog.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using AstraSW.Common;
using AstraSW.DesignCenter;
using AstraSW.UI.WPF;

namespace BuildingDesign.Plugin
{
	/// <summary>
	/// Plugin Status control.
	/// </summary>
	public class PluginStatusControl: Control, IWeakEventListener
	{
		/// <summary>
		/// Identifies the Plugin dependency property.
		/// </summary>
		public static readonly DependencyProperty PluginProperty = DependencyProperty.Register(
			"Plugin", typeof(IPlugin), typeof(PluginStatusControl),
			new PropertyMetadata(null, new PropertyChangedCallback(OnPluginChanged)));

		/// <summary>
		/// Purchase plugin command.
		/// </summary>
		public static readonly RoutedUICommandEx PurchasePluginCommand = new RoutedUICommandEx(
			Properties.Resources.PurchasePlugin, null, "PurchasePlugin", typeof(PluginStatusControl));

		/// <summary>
		/// Insert registration key command.
		/// </summary>
		public static readonly RoutedUICommandEx InsertRegistrationKeyCommand = new RoutedUICommandEx(
			Properties.Resources.InsertRegistrationKey, null, "InsertRegistrationKey", typeof(PluginStatusControl));

		/// <summary>
		/// Plugin up to date command.
		/// </summary>
		public static readonly RoutedUICommandEx PluginUpToDateCommand = new RoutedUICommandEx(
			Properties.Resources.PluginUpToDate, null, "PluginUpToDate", typeof(PluginStatusControl));

		/// <summary>Initializes the PluginStatusControl type.</summary>
		static PluginStatusControl()
		{
			// Makes WPF look up the default template keyed by this type; UpdateContent depends on
			// that template containing a Border.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PluginStatusControl),
				new FrameworkPropertyMetadata(typeof(PluginStatusControl)));
		}

		/// <summary>Construct a PluginStatusControl instance.</summary>
		public PluginStatusControl()
		{
			// The control itself never takes keyboard focus; only the buttons it creates do.
			IsTabStop = false;

			// The buttons built by SetupButton hold these commands, so a click routes the command
			// up to this control, where these bindings run the matching handler.
			CommandBindings.Add(new CommandBinding(CommandHelper.AddCommand, OnAddPlugin));
			CommandBindings.Add(new CommandBinding(PluginUpToDateCommand, OnPluginUpToDate));
			CommandBindings.Add(new CommandBinding(PurchasePluginCommand, OnPurchasePlugin));
			CommandBindings.Add(new CommandBinding(InsertRegistrationKeyCommand, OnInsertRegistrationKey));

			// receive server data events
			PropertyChangedEventManager.AddListener(DeploymentManager.Instance, this, "ServerDataState");
			// Weak listeners keep the singleton manager from holding this control alive; both
			// properties feed the condition that shows the registration-key button.
			PropertyChangedEventManager.AddListener(DeploymentManager.Instance, this, "UserDataValid");
		}

		/// <summary>Gets/sets the plugin.</summary>
		public IPlugin Plugin
		{
			get { return (IPlugin)GetValue(PluginProperty); }
			set { SetValue(PluginProperty, value); }
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call
		/// <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method
		/// is called just before a UI element displays in an application.
		/// For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The Border only exists once the template is applied, so any earlier UpdateContent
			// call returned without building content, and this call builds it.
			UpdateContent();
		}

		/// <summary>
		/// Receives property changed / collection changed events from DeploymentManager.
		/// </summary>
		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			// Every event rebuilds the content, whatever its sender or property name.
			UpdateContent();

			// Closes the key dialog once the current plugin reports State Registered; the field is
			// non-null only while that dialog is open, and closing it makes ShowDialog in
			// OnInsertRegistrationKey return.
			if (sender == Plugin && _registrationKeyWindow != null && e is PropertyChangedEventArgs)
			{
				string name = (e as PropertyChangedEventArgs).PropertyName;
				if (name == "State" && (sender as IPlugin).State == State.Registered)
				{
					_registrationKeyWindow.Close();
				}
			}

			return true;
		}

		#region Implementation

		/// <summary>
		/// Set only while ShowDialog blocks in OnInsertRegistrationKey and reset to null
		/// afterwards.
		/// </summary>
		Window _registrationKeyWindow;

		/// <summary>Handles the add plugins command.</summary>
		private void OnAddPlugin(object sender, ExecutedRoutedEventArgs e)
		{
			IPlugin plugin = Plugin;
			if (plugin != null)
			{
				// The plugin is installed only when this returns an empty array; otherwise the
				// user is told what is missing.
				string[] missing = PluginHost.Instance.MissingPrerequisities(plugin);
				if (missing.Length > 0)
				{
					// Joins the names with ", " and no trailing separator, e.g. {"A", "B"} gives
					// "A, B".
					string missingNames = string.Empty;
					for (int i = 0; i < missing.Length; ++i)
					{
						missingNames += missing[i];
						if (i+1 < missing.Length)
						{
							missingNames += ", ";
						}
					}

					string message = string.Format(Properties.Resources.PrerequisitiesNeededFormat, missingNames);

					MessageBox.Show(message, ApplicationInfo.Instance.Name,
						MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				else
				{
					PluginHost.Instance.InstallPlugin(plugin.Id, plugin.Name);
				}
			}
		}

		/// <summary>Handles the insert registration key command.</summary>
		private void OnInsertRegistrationKey(object sender, ExecutedRoutedEventArgs e)
		{
			IPlugin plugin = Plugin;
			if (plugin == null)
				return;

			// Clears any earlier key so the dialog opens empty; the two-way binding below then
			// writes the typed key back into the plugin's CertificationKey.
			plugin.CertificationKey = null;

			TextBoxWithDefaultValue tb = new TextBoxWithDefaultValue();
			tb.Margin = new Thickness(25);
			tb.DefaultText = Properties.Resources.DoInsertRegistrationKey;
			tb.MinWidth = 350;
			tb.SetBinding(TextBoxWithDefaultValue.TextValueProperty,
				new Binding("CertificationKey") { Mode = BindingMode.TwoWay, Source = plugin });

			string title = string.Format("{0} , {1}", plugin.Name, Properties.Resources.InsertRegistrationKey);
			_registrationKeyWindow = AstraSW.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(
				tb, title, IconProvider.Instance.GetIcon(InsertRegistrationKeyCommand.Name, 16));
			// Blocks until the user closes the dialog or ReceiveWeakEvent closes it after
			// registration; the field is cleared afterwards so later events do not touch a closed
			// window.
			_registrationKeyWindow.ShowDialog();
			_registrationKeyWindow = null;
		}

		/// <summary>Handle purchase plugin command.</summary>
		private void OnPurchasePlugin(object sender, ExecutedRoutedEventArgs e)
		{
			IPlugin plugin = Plugin;
			if (plugin == null)
				return;

			PurchaseWizard.Wizard wizard = new PurchaseWizard.Wizard();
			wizard.Data = new PurchaseWizard.PurchaseWizardData(plugin);

			// The title is the purchase header followed by the name and version formatted by
			// DeploymentManager.
			string title = Properties.Resources.PurchasePluginHeader + " " + DeploymentManager.FormatPlugin(plugin.Name, plugin.Version);

			var window = AstraSW.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(
				wizard, title, IconProvider.Instance.GetIcon(plugin.Name, 16));
			window.ShowDialog();
		}

		/// <summary>Handle plugin up to date command.</summary>
		private void OnPluginUpToDate(object sender, ExecutedRoutedEventArgs e)
		{
			// setup available versions popup
			// only consider stable versions; we don't want beta
			ContentPresenter content = new ContentPresenter
			{
				Content = DeploymentManager.Instance.GetAllVersions(Plugin.Id).Where(v => v.Version.Revision == 0).ToArray(),
				Margin = new Thickness(5),
				ContentTemplate = Application.Current.FindResource(
					new ComponentResourceKey(typeof(PluginStatusControl), "VersionListTemplate")) as DataTemplate
			};

			// The popup shows only versions whose Revision is 0. In a CommandBinding handler,
			// sender is the element that owns the binding, which is this control, so the popup is
			// placed relative to it.
			Popup popup = content.ToPopup(null, false, null, false, true, true);
			popup.PlacementTarget = sender as UIElement;
			popup.OpenAndFocus();
		}

		/// <summary>Updates the content of the control.</summary>
		private void UpdateContent()
		{
			// Returns null before the template is applied, and then nothing is built.
			Border border = this.FindChild<Border>();
			if (border == null)
				return;

			// Clearing first means a null plugin, or a State that none of the cases below matches,
			// leaves the Border empty.
			border.Child = null;

			IPlugin plugin = Plugin;
			if (plugin == null)
				return;

			switch (plugin.State)
			{
				case State.Available:
					SetupAddContent(border, plugin);
					break;

				case State.Purchased:
					SetupPurchasedContent(border, plugin);
					break;

				case State.Installed:
					SetupRegisterContent(border, plugin);
					break;

				case State.Registered:
					SetupRegisteredContent(border, plugin);
					break;
			}

			// Makes WPF requery CanExecute so the newly created command buttons get a current
			// enabled state.
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>Sets up the add plugin content.</summary>
		private void SetupAddContent(Border border, IPlugin plugin)
		{
			StackPanel sp = new StackPanel { Orientation = Orientation.Horizontal };

			sp.Children.Add(new TextBlock
			{
				Text = CommandHelper.AddCommand.Text,
				Margin = new Thickness(10,2,10,2),
				FontWeight = FontWeights.SemiBold,
				VerticalAlignment = VerticalAlignment.Center
			});

			// In the Available state the only action is adding the plugin.
			sp.Children.Add(SetupButton(CommandHelper.AddCommand));

			border.Child = sp;
		}

		/// <summary>Sets up the install register content.</summary>
		private void SetupRegisterContent(Border border, IPlugin plugin)
		{
			StackPanel sp = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment= VerticalAlignment.Center };

			StackPanel sp1 = new StackPanel { Orientation = Orientation.Vertical };
			sp1.Children.Add(new TextBlock
			{
				Text = Properties.Resources.PluginTrialVersion, 
				VerticalAlignment= VerticalAlignment.Bottom, 
				Margin = new Thickness(10, 2, 10, 0)
			});
			TextBlock text = new TextBlock
			{
				HorizontalAlignment = HorizontalAlignment.Right,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 0, 10, 2),
				FontWeight = FontWeights.SemiBold,
				Foreground = Brushes.Red
			};
			sp1.Children.Add(text);

			// A positive count is shown in parentheses, e.g. 12 gives "  (12)"; zero or a negative
			// count shows the disabled text instead.
			if ( plugin.RemainingTrialDays > 0 )
			{
				text.Text = string.Format("  ({0})", plugin.RemainingTrialDays.ToString());
			}
			else
			{
				text.Text = Properties.Resources.PluginDisabled;
			}
			
			sp.Children.Add(sp1);
			
			// The register button appears only while user data is invalid or the server data state
			// is below Valid.
			if ( !DeploymentManager.Instance.UserDataValid || DeploymentManager.Instance.ServerDataState < ServerDataState.Valid )
			{
				sp.Children.Add(SetupButton(InsertRegistrationKeyCommand));				
			}

			// In the Installed state the purchase button is always present, after the optional key
			// button.
			sp.Children.Add(SetupButton(PurchasePluginCommand));

			border.Child = sp;
		}

		/// <summary>Sets up the registered content.</summary>
		private void SetupRegisteredContent(Border border, IPlugin plugin)
		{
			StackPanel sp = new StackPanel { Orientation = Orientation.Horizontal };

			sp.Children.Add(new TextBlock
			{
				Text = Properties.Resources.PluginRegistered,
				Margin = new Thickness(10, 2, 10, 2),
				FontWeight = FontWeights.SemiBold,
				VerticalAlignment = VerticalAlignment.Center
			});

			// The up-to-date button opens the popup that lists stable versions.
			sp.Children.Add(SetupButton(PluginUpToDateCommand));

			border.Child = sp;
		}

		/// <summary>Sets up the purchased content.</summary>
		private void SetupPurchasedContent(Border border, IPlugin plugin)
		{
			StackPanel sp = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };

			StackPanel sp1 = new StackPanel { Orientation = Orientation.Vertical };
			sp1.Children.Add(new TextBlock
			{
				Text = Properties.Resources.PluginPurchased,
				Margin = new Thickness(10, 2, 10, 0),
				FontWeight = FontWeights.SemiBold,
				VerticalAlignment = VerticalAlignment.Bottom
			});
			TextBlock text = new TextBlock
			{ 
				Margin = new Thickness(0, 0, 10, 2),
				VerticalAlignment= VerticalAlignment.Top, 
				HorizontalAlignment = HorizontalAlignment.Right, 
				FontWeight = FontWeights.SemiBold,
				Foreground = Brushes.Red
			};
			sp1.Children.Add(text);

			// Same trial-day display as the Installed state: for example 3 gives "  (3)", and 0 or
			// less gives the disabled text.
			if ( plugin.RemainingTrialDays > 0 )
			{
				text.Text = string.Format("  ({0})", plugin.RemainingTrialDays.ToString());
			}
			else
			{
				text.Text = Properties.Resources.PluginDisabled;
			}
			
			sp.Children.Add(sp1);

			// Same condition as in SetupRegisterContent; this state offers no purchase button.
			if ( !DeploymentManager.Instance.UserDataValid || DeploymentManager.Instance.ServerDataState < ServerDataState.Valid )
			{
				sp.Children.Add(SetupButton(InsertRegistrationKeyCommand));
			}

			border.Child = sp;
		}

		/// <summary>Sets up a nice button with a command.</summary>
		private static Button SetupButton(RoutedUICommandEx command)
		{
			Button btn = new Button();

			btn.Cursor = Cursors.Hand;
			btn.Command = command;
			// The command object itself is the content; the icon style merged in below is what
			// renders it.
			btn.Content = command;
			btn.ToolTip = command.Text;
			btn.BorderThickness = new Thickness(1);
			btn.Background = Brushes.Transparent;

			// Commands are compared by reference to choose colours; any other command keeps the
			// transparent background and the default border brush.
			if (command == PluginUpToDateCommand)
			{
				btn.BorderBrush = Brushes.Gray;
			}
			else if (command == PurchasePluginCommand)
			{
				btn.Background = Brushes.LightGreen;
				btn.BorderBrush = Brushes.Green;
			}
			else if (command == InsertRegistrationKeyCommand)
			{
				btn.Background = Brushes.LightBlue;
				btn.BorderBrush = Brushes.Blue;
			}
			else if (command == CommandHelper.AddCommand)
			{
				btn.Background = Brushes.LightGreen;
				btn.BorderBrush = Brushes.Green;
			}

			btn.Margin = new Thickness(0, 0, 5, 0);
			btn.Padding = new Thickness(5);
			// Starts from the application's toolbar button style and combines it with the command
			// icon style; FindResource throws if the toolbar style key cannot be resolved.
			btn.Style = (Application.Current.FindResource(ToolBar.ButtonStyleKey) as System.Windows.Style)
				.BaseOn(RoutedUICommandEx.ButtonIconStyle, true);

			return btn;
		}

		/// <summary>Plugin property changed.</summary>
		private static void OnPluginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The callback is static, so the instance whose property changed comes in as d.
			PluginStatusControl control = d as PluginStatusControl;

			// The new plugin's State and AvailableVersion changes are delivered weakly to
			// ReceiveWeakEvent; a null value fails the type test and adds no listener.
			if (e.NewValue is INotifyPropertyChanged)
			{
				PropertyChangedEventManager.AddListener(e.NewValue as INotifyPropertyChanged, control, "State");
				PropertyChangedEventManager.AddListener(e.NewValue as INotifyPropertyChanged, control, "AvailableVersion");
			}

			// Detaches from the previous plugin so its later changes no longer rebuild this
			// control.
			if (e.OldValue is INotifyPropertyChanged)
			{
				PropertyChangedEventManager.RemoveListener(e.OldValue as INotifyPropertyChanged, control, "State");
				PropertyChangedEventManager.RemoveListener(e.OldValue as INotifyPropertyChanged, control, "AvailableVersion");
			}

			// Rebuilds right away for the new plugin, or clears the content when it is null.
			control.UpdateContent();
		}

		#endregion Implementation
	}
}
