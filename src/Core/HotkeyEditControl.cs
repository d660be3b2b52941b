/*
 * Records a hotkey for a settings panel: a click on the transparent capture area puts the panel
 * into a waiting state that starts a HotKeyListener, and the first keyboard combination or
 * controller button it reports becomes the stored HotKey. Every state change goes through
 * SetState, which redraws the tip text and buttons, starts or stops the listener, and then
 * notifies subscribers. HotKey holds a modifier, key code, OEM code and input type, compares and
 * hashes on those values, formats them for display, and raises pressed, released and
 * enabled-changed callbacks. KeyboardHook keeps static key-down and key-up handler lists and holds
 * one system-wide low-level keyboard hook only while at least one handler is registered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Trainer;

namespace Core
{
	/// <summary>
	/// HotKeyCapturePanel.xaml 的交互逻辑
	/// </summary>
	public partial class HotKeyCapturePanel : UserControl
	{
		/// <summary>
		/// Owned by this panel; UpdateView starts it only in the WaitCaptureKey state and stops it
		/// in every other state.
		/// </summary>
		private readonly HotKeyListener hotKeyListener;
		private readonly LocalizedText localizedText;
		/// <summary>
		/// Null means no hotkey. SetHotKey never keeps an all-zero hotkey, and UpdateView clears
		/// this field when it enters None, NoHotkey or UserSetting.
		/// </summary>
		private HotKey hotKey;

		public delegate void CaptureStateChangedHandler( CaptureState state );
		/// <summary>
		/// Multicast delegate built by SubscribeStateChanged and UnsubscribeStateChanged and
		/// invoked by SetState.
		/// </summary>
		private CaptureStateChangedHandler stateChanged;


		private CaptureState state;

		public CaptureState GetState()
		{
			return this.state;
		}

		/// <summary>
		/// The view is updated before subscribers run, so handlers see the new tip text and
		/// listener state. Subscribers are notified even when the value equals the current state.
		/// </summary>
		public void SetState( CaptureState value )
		{
			this.state = value;
			this.UpdateView();
			if( this.stateChanged != null )
				this.stateChanged( this.state );
		}

		internal HotKey GetHotKey()
		{
			return this.hotKey;
		}

		/// <summary>
		/// An empty hotkey (modifier, key code and OEM code all zero) is stored as null, so it
		/// leads to None rather than HotkeyCaptured.
		/// </summary>
		internal void SetHotKey( HotKey value )
		{
			this.hotKey = value;
			if( this.hotKey != null && this.hotKey.IsEmpty() )
				this.hotKey = null;
			this.SetState( this.hotKey == null ? CaptureState.None : CaptureState.HotkeyCaptured );
		}

		public HotKeyCapturePanel()
		{
			this.localizedText = LocalizedText.Instance;
			// Must run before SetState below, because UpdateView writes to TipBox and the buttons
			// created here.
			this.InitializeComponent();
			// Created before the first SetState, because UpdateView calls Stop on it.
			this.hotKeyListener = new HotKeyListener();
			this.hotKeyListener.AddCombinationPressed( new HotKeyListener.HotKeyCombinationHandler( this.OnCombinationPressed ) );
			this.hotKeyListener.AddXButtonPressed( new HotKeyListener.XButtonEventHandler( this.OnXButtonPressed ) );
			this.SetState( CaptureState.None );
		}

		/// <summary>
		/// Lock-free add: Delegate.Combine builds a new delegate, and CompareExchange stores it
		/// only if the field still holds the value read. If another thread changed the field in
		/// between, the loop retries with that newer value, so no subscription is lost.
		/// </summary>
		public void SubscribeStateChanged( CaptureStateChangedHandler handler )
		{
			CaptureStateChangedHandler original;
			CaptureStateChangedHandler current = this.stateChanged;
			do
			{
				original = current;
				CaptureStateChangedHandler combined = (CaptureStateChangedHandler)Delegate.Combine(original, handler);
				current = Interlocked.CompareExchange<CaptureStateChangedHandler>(ref this.stateChanged, combined, original);
			}
			while (current != original);
		}

		/// <summary>
		/// Same retry loop as SubscribeStateChanged, with Delegate.Remove. Removing a handler that
		/// is not subscribed leaves the list unchanged.
		/// </summary>
		public void UnsubscribeStateChanged( CaptureStateChangedHandler handler )
		{
			CaptureStateChangedHandler original;
			CaptureStateChangedHandler current = this.stateChanged;
			do
			{
				original = current;
				CaptureStateChangedHandler remaining = (CaptureStateChangedHandler)Delegate.Remove(original, handler);
				current = Interlocked.CompareExchange<CaptureStateChangedHandler>(ref this.stateChanged, remaining, original);
			}
			while (current != original);
		}

		/// <summary>
		/// Maps the current state to the tip text, tip position, button visibility and listener
		/// activity.
		/// </summary>
		private void UpdateView()
		{
			switch( this.GetState() )
			{
				case CaptureState.None:
				case CaptureState.NoHotkey:
				{
					// Entering None or NoHotkey discards any stored hotkey, so SetState(None)
					// alone is enough to clear it.
					this.hotKey = null;
					this.TipBox.Text = this.localizedText.GetClickToSetHotkey();
					this.ClearButton.Visibility = this.TryButton.Visibility = Visibility.Hidden;
					this.TipBox.VerticalAlignment = VerticalAlignment.Center;
					this.hotKeyListener.Stop();
					break;
				}
				case CaptureState.WaitCaptureKey:
				{
					this.TipBox.Text = this.localizedText.GetPressHotkeyPrompt();
					this.ClearButton.Visibility = this.TryButton.Visibility = Visibility.Hidden;
					this.TipBox.VerticalAlignment = VerticalAlignment.Center;
					this.hotKeyListener.Start();
					break;
				}
				// Precondition: a hotkey must be stored before this state is set. ToString is
				// called on it with no null check.
				case CaptureState.HotkeyCaptured:
				{
					this.TipBox.Text = this.GetHotKey().ToString();
					this.TipBox.VerticalAlignment = VerticalAlignment.Top;
					this.ClearButton.Visibility = this.TryButton.Visibility = Visibility.Visible;
					this.hotKeyListener.Stop();
					break;
				}
				// Handled exactly like None.
				case CaptureState.UserSetting:
				{
					this.hotKey = null;
					this.TipBox.Text = this.localizedText.GetClickToSetHotkey();
					this.ClearButton.Visibility = this.TryButton.Visibility = Visibility.Hidden;
					this.TipBox.VerticalAlignment = VerticalAlignment.Center;
					this.hotKeyListener.Stop();
					break;
				}
			}
		}

		/// <summary>
		/// Once a hotkey is captured, clicks on the area are ignored. Recapture goes through
		/// Try_OnClick instead.
		/// </summary>
		private void OnCapturePreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			if( this.GetState() == CaptureState.HotkeyCaptured )
				return;
			this.SetState( CaptureState.WaitCaptureKey );
		}

		/// <summary>
		/// Moving the pointer away while waiting cancels the capture. The earlier hotkey is shown
		/// again if one is stored; otherwise the panel returns to None.
		/// </summary>
		private void OnCaptureMouseLeave( object sender, MouseEventArgs e )
		{
			if( this.GetState() == CaptureState.WaitCaptureKey )
				this.SetState( this.GetHotKey() == null ? CaptureState.None : CaptureState.HotkeyCaptured );
		}

		private void Try_OnClick( object sender, RoutedEventArgs e )
		{
			this.SetState( CaptureState.WaitCaptureKey );
		}

		/// <summary>
		/// Setting the field to null first means SetHotKey-style validation is skipped; NoHotkey
		/// then resets the view and stops the listener.
		/// </summary>
		private void Clear_OnClick( object sender, RoutedEventArgs e )
		{
			this.hotKey = null;
			this.SetState( CaptureState.NoHotkey );
		}

		/// <summary>
		/// Dispatcher.Invoke runs the update synchronously on the control's thread, because
		/// SetHotKey changes WPF elements. The pressed button value is stored as the key code, with
		/// no modifier and no OEM code.
		/// </summary>
		private void OnXButtonPressed( Xbutton button )
		{
			this.Dispatcher.Invoke( delegate
			{
				HotKey pressed = new HotKey( null ) { KeyCode = ( int )button };
				pressed.SetHotKeyType( HotKeyType.XboxControler );
				this.SetHotKey( pressed );
			} );
		}

		/// <summary>
		/// All three values are copied as reported. If all are zero, SetHotKey treats the result as
		/// no hotkey.
		/// </summary>
		private void OnCombinationPressed( ModifierKey modifier, int keyCode, int oemKeyCode )
		{
			HotKey pressed = new HotKey( null );
			pressed.SetModifier( modifier );
			pressed.KeyCode = keyCode;
			pressed.SetOemCode( oemKeyCode );
			this.SetHotKey( pressed );
		}
	}

	/// <summary>
	/// Value-like description of a hotkey that can also carry an action and callbacks. Equality and
	/// hashing use only the modifier, key code, OEM code and type.
	/// </summary>
	internal class HotKey
	{
		/// <summary>
		/// Fixed display order for controller buttons in ToString, filled by the static
		/// constructor.
		/// </summary>
		private static readonly Xbutton[] xboxButtons;
		/// <summary>
		/// May be null, in which case ExecuteAction does nothing.
		/// </summary>
		private readonly ICommandExecuteor action;
		private bool enable;
		private ModifierKey modifier;
		private HotKeyType hotKeyType;
		private int keyCode;
		private int oemCode;
		private Action pressed;
		private Action released;
		private Action<bool> enabledChanged;

		public ModifierKey GetModifier()
		{
			return this.modifier;
		}

		public void SetModifier( ModifierKey value )
		{
			this.modifier = value;
		}

		public HotKeyType GetHotKeyType()
		{
			return this.hotKeyType;
		}

		public void SetHotKeyType( HotKeyType value )
		{
			this.hotKeyType = value;
		}

		public int KeyCode
		{
			get
			{
				return this.keyCode;
			}
			set
			{
				this.keyCode = value;
			}
		}

		public int GetOemCode()
		{
			return this.oemCode;
		}

		public void SetOemCode( int value )
		{
			this.oemCode = value;
		}

		/// <summary>
		/// The enabled-changed callback fires only on a real change; setting the same value again
		/// is ignored.
		/// </summary>
		public bool Enable
		{
			get
			{
				return this.enable;
			}
			set
			{
				if( this.enable == value )
					return;
				this.enable = value;
				if( this.enabledChanged != null )
					this.enabledChanged( this.enable );
			}
		}

		/// <summary>
		/// Uses the same lock-free Combine and CompareExchange retry loop as
		/// HotKeyCapturePanel.SubscribeStateChanged. The remove and released/enabled variants below
		/// follow the same pattern.
		/// </summary>
		public void AddPressedHandler( Action handler )
		{
			Action original;
			Action current = this.pressed;
			do
			{
				original = current;
				Action combined = ( Action )Delegate.Combine( original, handler );
				current = Interlocked.CompareExchange<Action>( ref this.pressed, combined, original );
			}
			while( current != original );
		}

		public void RemovePressedHandler( Action handler )
		{
			Action original;
			Action current = this.pressed;
			do
			{
				original = current;
				Action remaining = ( Action )Delegate.Remove( original, handler );
				current = Interlocked.CompareExchange<Action>( ref this.pressed, remaining, original );
			}
			while( current != original );
		}

		public void AddReleasedHandler( Action handler )
		{
			Action original;
			Action current = this.released;
			do
			{
				original = current;
				Action combined = ( Action )Delegate.Combine( original, handler );
				current = Interlocked.CompareExchange<Action>( ref this.released, combined, original );
			}
			while( current != original );
		}

		public void RemoveReleasedHandler( Action handler )
		{
			Action original;
			Action current = this.released;
			do
			{
				original = current;
				Action remaining = ( Action )Delegate.Remove( original, handler );
				current = Interlocked.CompareExchange<Action>( ref this.released, remaining, original );
			}
			while( current != original );
		}

		public void AddEnabledChangedHandler( Action<bool> handler )
		{
			Action<bool> original;
			Action<bool> current = this.enabledChanged;
			do
			{
				original = current;
				Action<bool> combined = ( Action<bool> )Delegate.Combine( original, handler );
				current = Interlocked.CompareExchange<Action<bool>>( ref this.enabledChanged, combined, original );
			}
			while( current != original );
		}

		public void RemoveEnabledChangedHandler( Action<bool> handler )
		{
			Action<bool> original;
			Action<bool> current = this.enabledChanged;
			do
			{
				original = current;
				Action<bool> remaining = ( Action<bool> )Delegate.Remove( original, handler );
				current = Interlocked.CompareExchange<Action<bool>>( ref this.enabledChanged, remaining, original );
			}
			while( current != original );
		}

		public HotKey( ICommandExecuteor action )
		{
			this.action = action;
		}

		public void NotifyModifierChanged( ModifierKey modifierKey )
		{
		}

		public void ExecuteAction( ModifierKey modifierKey )
		{
			if( this.action != null )
				this.action.Execute();
		}

		/// <summary>
		/// Ignores the hotkey type, so a controller hotkey with key code 0 also counts as empty.
		/// </summary>
		public bool IsEmpty()
		{
			return this.GetModifier() == 0 && this.KeyCode == 0 && this.GetOemCode() == 0;
		}

		public override bool Equals( object obj )
		{
			if( !( obj is HotKey ) )
				return false;
			return this.IsSameAs( ( HotKey )obj );
		}

		/// <summary>
		/// Unlike IsEmpty, this also compares the type, so the same numbers as keyboard and
		/// controller input are not equal.
		/// </summary>
		protected bool IsSameAs( HotKey other )
		{
			return this.GetModifier() == other.GetModifier() && this.KeyCode == other.KeyCode && this.GetOemCode() == other.GetOemCode() && this.GetHotKeyType() == other.GetHotKeyType();
		}

		/// <summary>
		/// Mixes the fields with XOR and a multiply by 397; overflow wraps in the default unchecked
		/// context. Example: modifier 2, key code 65, OEM 0, type 0 gives 794, then 794^65=859,
		/// 859*397=341023, 341023*397=135386131, and XOR 0 leaves 135386131.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = ( int )this.GetModifier() * 397;
			hash = ( hash ^ this.KeyCode ) * 397;
			hash = ( hash ^ this.GetOemCode() ) * 397;
			return hash ^ ( int )this.GetHotKeyType();
		}

		/// <summary>
		/// Returns the localized not-set text for an empty hotkey. Otherwise, keyboard hotkeys
		/// become modifier names joined by "+" followed by the key, and controller hotkeys become a
		/// label followed by the pressed buttons.
		/// </summary>
		public override string ToString()
		{
			if( this.GetModifier() == 0 && this.KeyCode == 0 && this.GetOemCode() == 0 )
				return LocalizedText.Instance.GetNotSet();
			StringBuilder builder = new StringBuilder();
			if( this.GetHotKeyType() == HotKeyType.OrdinaryKey )
			{
				if( this.GetModifier() != 0 )
				{
					// Enum.GetValues returns the values in ascending order, so modifiers always
					// print in the same order regardless of how they were combined.
					foreach( ModifierKey key in Enum.GetValues( typeof( ModifierKey ) ) )
					{
						if( key != 0 && ( key & this.GetModifier() ) == key )
						{
							builder.Append( key );
							builder.Append( "+" );
						}
					}
				}
				// A key code of 255 is shown through its OEM code instead of a key name.
				if( this.KeyCode == 255 )
					builder.AppendFormat( "OemKey:[{0}]", this.GetOemCode() );
				else
					builder.Append( ( Keys )this.KeyCode );
			}
			else
			{
				builder.Append( string.Format( "{0}:", LocalizedText.Instance.GetXpadLabel() ) );
				// The key code is read as a set of button bits. Each listed button whose bits are
				// all present is printed in array order, for example "LB+A" when LB and A are set.
				Xbutton buttons = ( Xbutton )this.KeyCode;
				int count = 0;
				foreach( Xbutton button in HotKey.xboxButtons )
				{
					if( ( buttons & button ) == button )
					{
						if( count > 0 )
							builder.Append( "+" );
						builder.Append( button );
						count++;
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Does nothing if no pressed handler is registered.
		/// </summary>
		public void RaisePressed()
		{
			if( this.pressed != null )
				this.pressed();
		}

		public void RaiseReleased()
		{
			if( this.released != null )
				this.released();
		}

		static HotKey()
		{
			HotKey.xboxButtons = new Xbutton[]
			{
				Xbutton.LB,
				Xbutton.RB,
				Xbutton.LS,
				Xbutton.RS,
				Xbutton.LT,
				Xbutton.RT,
				Xbutton.Up,
				Xbutton.Down,
				Xbutton.Left,
				Xbutton.Right,
				Xbutton.Back,
				Xbutton.Start,
				Xbutton.A,
				Xbutton.B,
				Xbutton.X,
				Xbutton.Y
			};
		}
	}

	/// <summary>
	/// Shares one native low-level keyboard hook among all subscribers and routes each key message
	/// to the static key-down or key-up handler lists.
	/// </summary>
	internal static class KeyboardHook
	{
		/// <summary>
		/// Sequential layout, so Marshal.PtrToStructure can copy the native record at lParam into
		/// these fields in declaration order.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		private struct KeyboardLowLevelData
		{
			public readonly int VirtualKeyCode;
			public readonly int ScanCode;
			public readonly int Flags;
			public readonly int Time;
			public readonly int ExtraInfo;
		}

		public delegate void KeyboardHookHandler( object sender, KeyHookEventArgs e );

		private const int WH_KEYBOARD_LL = 13;

		/// <summary>
		/// Held in a static field so the delegate passed to native code is not garbage-collected
		/// while the hook is installed.
		/// </summary>
		private static NativeMethods.HookProcedure hookProcedure;
		/// <summary>
		/// Zero means no hook is installed; Install and Unhook both test for it.
		/// </summary>
		private static int hookHandle;
		private static readonly object syncRoot;
		private static KeyboardHookHandler keyDownHandlers;
		private static KeyboardHookHandler keyUpHandlers;

		/// <summary>
		/// Removes the hook even while handlers remain registered. A later Subscribe call installs
		/// it again, because InstallIfNeeded sees the remaining handlers.
		/// </summary>
		internal static void Uninstall()
		{
			KeyboardHook.Unhook();
		}

		/// <summary>
		/// Removing before adding keeps a handler from being registered twice, so repeated
		/// subscribes still produce one call per key.
		/// </summary>
		public static void SubscribeKeyDown( KeyboardHookHandler handler )
		{
			KeyboardHook.RemoveKeyDown( handler );
			KeyboardHook.AddKeyDown( handler );
			KeyboardHook.InstallIfNeeded();
		}

		/// <summary>
		/// Once both handler lists are empty, the system-wide hook is released.
		/// </summary>
		public static void UnsubscribeKeyDown( KeyboardHookHandler handler )
		{
			KeyboardHook.RemoveKeyDown( handler );
			KeyboardHook.UnhookIfUnused();
		}

		public static void SubscribeKeyUp( KeyboardHookHandler handler )
		{
			KeyboardHook.RemoveKeyUp( handler );
			KeyboardHook.AddKeyUp( handler );
			KeyboardHook.InstallIfNeeded();
		}

		public static void UnsubscribeKeyUp( KeyboardHookHandler handler )
		{
			KeyboardHook.RemoveKeyUp( handler );
			KeyboardHook.UnhookIfUnused();
		}

		private static void AddKeyDown( KeyboardHookHandler handler )
		{
			KeyboardHookHandler original;
			KeyboardHookHandler current = KeyboardHook.keyDownHandlers;
			do
			{
				original = current;
				KeyboardHookHandler combined = ( KeyboardHookHandler )Delegate.Combine( original, handler );
				current = Interlocked.CompareExchange<KeyboardHookHandler>( ref KeyboardHook.keyDownHandlers, combined, original );
			}
			while( current != original );
		}

		private static void RemoveKeyDown( KeyboardHookHandler handler )
		{
			KeyboardHookHandler original;
			KeyboardHookHandler current = KeyboardHook.keyDownHandlers;
			do
			{
				original = current;
				KeyboardHookHandler remaining = ( KeyboardHookHandler )Delegate.Remove( original, handler );
				current = Interlocked.CompareExchange<KeyboardHookHandler>( ref KeyboardHook.keyDownHandlers, remaining, original );
			}
			while( current != original );
		}

		private static void AddKeyUp( KeyboardHookHandler handler )
		{
			KeyboardHookHandler original;
			KeyboardHookHandler current = KeyboardHook.keyUpHandlers;
			do
			{
				original = current;
				KeyboardHookHandler combined = ( KeyboardHookHandler )Delegate.Combine( original, handler );
				current = Interlocked.CompareExchange<KeyboardHookHandler>( ref KeyboardHook.keyUpHandlers, combined, original );
			}
			while( current != original );
		}

		private static void RemoveKeyUp( KeyboardHookHandler handler )
		{
			KeyboardHookHandler original;
			KeyboardHookHandler current = KeyboardHook.keyUpHandlers;
			do
			{
				original = current;
				KeyboardHookHandler remaining = ( KeyboardHookHandler )Delegate.Remove( original, handler );
				current = Interlocked.CompareExchange<KeyboardHookHandler>( ref KeyboardHook.keyUpHandlers, remaining, original );
			}
			while( current != original );
		}

		/// <summary>
		/// Runs for every low-level keyboard event. Each handler group is invoked only if it is
		/// non-null and the message number matches, and the handlers share one KeyHookEventArgs per
		/// group so they can mark the key handled.
		/// </summary>
		private static int HookCallback( int code, int wParam, IntPtr lParam )
		{
			bool handled = false;
			// A negative code must be passed on to CallNextHookEx without processing, so the event
			// data is read only for code >= 0.
			if( code >= 0 )
			{
				KeyboardLowLevelData data = ( KeyboardLowLevelData )Marshal.PtrToStructure( lParam, typeof( KeyboardLowLevelData ) );
				if( KeyboardHook.keyUpHandlers != null
					&& ( wParam == 257 || wParam == 261 ) )
				{
					KeyHookEventArgs upArgs = new KeyHookEventArgs( ( Keys )data.VirtualKeyCode, data.ScanCode, KeyboardSimulator.IsSimulating );
					KeyboardHook.keyUpHandlers( null, upArgs );
					handled = upArgs.IsHandled();
				}
				if( KeyboardHook.keyDownHandlers != null
					&& ( wParam == 256 || wParam == 260 ) )
				{
					KeyHookEventArgs downArgs = new KeyHookEventArgs( ( Keys )data.VirtualKeyCode, data.ScanCode, KeyboardSimulator.IsSimulating );
					KeyboardHook.keyDownHandlers( null, downArgs );
					// The OR means this second group can only add to the result of the first,
					// never clear it.
					handled |= downArgs.IsHandled();
				}
			}
			// A nonzero return without calling CallNextHookEx stops the key from reaching the rest
			// of the hook chain.
			if( handled )
				return -1;
			return NativeMethods.CallNextHookEx( KeyboardHook.hookHandle, code, wParam, lParam );
		}

		/// <summary>
		/// Does nothing if a hook already exists. A null module handle and thread id 0 install the
		/// low-level hook for all threads. Failure throws with the last Win32 error.
		/// </summary>
		private static void Install()
		{
			if( KeyboardHook.hookHandle != 0 )
				return;
			KeyboardHook.hookProcedure = new NativeMethods.HookProcedure( KeyboardHook.HookCallback );
			KeyboardHook.hookHandle = NativeMethods.SetWindowsHookEx( WH_KEYBOARD_LL, KeyboardHook.hookProcedure, IntPtr.Zero, 0 );
			if( KeyboardHook.hookHandle != 0 )
				return;
			throw new Win32Exception( Marshal.GetLastWin32Error() );
		}

		/// <summary>
		/// The handle and delegate are cleared before the result is checked, and a zero result
		/// throws with the last Win32 error.
		/// </summary>
		private static void Unhook()
		{
			if( KeyboardHook.hookHandle == 0 )
				return;
			int result = NativeMethods.UnhookWindowsHookEx( KeyboardHook.hookHandle );
			KeyboardHook.hookHandle = 0;
			KeyboardHook.hookProcedure = null;
			if( result != 0 )
				return;
			throw new Win32Exception( Marshal.GetLastWin32Error() );
		}

		static KeyboardHook()
		{
			// syncRoot serializes the install and unhook decisions. The handler lists themselves
			// are updated lock-free outside it.
			KeyboardHook.syncRoot = new object();
			KeyboardHook.Unhook();
		}

		/// <summary>
		/// Called after a handler is added; Install returns at once if the hook already exists.
		/// </summary>
		private static void InstallIfNeeded()
		{
			lock( KeyboardHook.syncRoot )
			{
				if( KeyboardHook.keyDownHandlers != null || KeyboardHook.keyUpHandlers != null )
					KeyboardHook.Install();
			}
		}

		/// <summary>
		/// Checks both lists under the lock, so a hook still needed by the other list is kept.
		/// </summary>
		private static void UnhookIfUnused()
		{
			lock( KeyboardHook.syncRoot )
			{
				if( KeyboardHook.keyDownHandlers == null && KeyboardHook.keyUpHandlers == null )
					KeyboardHook.Unhook();
			}
		}
	}
}
