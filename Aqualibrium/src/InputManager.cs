/*
 * Tracks gamepad and keyboard input for one player, keeping the current and the previous snapshot
 * of each device. Update must run once per frame before any query, because it shifts the current
 * snapshots into the previous slots and then reads fresh ones. The "Pressed" queries report the
 * frame on which a button or key goes from released to pressed, while the "Down" and "Up" queries
 * look only at the current snapshot. The direction helpers merge keys, D-pad and left stick,
 * either as booleans or as summed axis values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Sce.PlayStation.Core.Environment;

namespace Aqualibrium
{
	public class InputManager
	{
		/// <summary>
		/// Supplies the player index to poll, whether keyboard play is on, and the confirm/cancel
		/// button mapping.
		/// </summary>
		GameMain game;
		
		/// <summary>
		/// Update shifts each current snapshot into its previous field, so the edge checks compare
		/// two frames.
		/// </summary>
		GamePadState prevButtonState, buttonState;
	    KeyboardState prevKeyboardState, keyboardState;
		
		public InputManager (GameMain game)
		{
			this.game = game;
		}
		
		/// <summary>
		/// The previous snapshots must be copied before the new ones are read, otherwise both
		/// fields would hold the same frame and no press would ever be seen.
		/// </summary>
		public void Update ()
		{
			// store previous capture
			prevButtonState = buttonState;
			prevKeyboardState = keyboardState;
			
			// capture current input state
			buttonState = GamePad.GetState(game.PlayerIndex);
		    keyboardState = Keyboard.GetState();
		}

		public bool IsConnected
		{
			get
			{
				// In keyboard mode the pad state is never consulted, so a missing pad still counts
				// as connected.
				if (game.UseKeyboard)
                    return true;
                return buttonState.IsConnected;
			}
		}
		
		//Checks whether the specified button has been pressed down or not.
		public bool IsButtonPressed (Buttons buttons)
		{
			// A button held across frames is true only on the first Update after it goes down. Any
			// Buttons value not listed below falls through and returns false.
			bool result = false;
			switch (buttons)
			{
			case Buttons.A:
				if (buttonState.Buttons.A == ButtonState.Pressed && prevButtonState.Buttons.A == ButtonState.Released) result = true;
				break;
			case Buttons.B:
				if (buttonState.Buttons.B == ButtonState.Pressed && prevButtonState.Buttons.B == ButtonState.Released) result = true;
				break;
			case Buttons.X:
				if (buttonState.Buttons.X == ButtonState.Pressed && prevButtonState.Buttons.X == ButtonState.Released) result = true;
				break;
			case Buttons.Y:
				if (buttonState.Buttons.Y == ButtonState.Pressed && prevButtonState.Buttons.Y == ButtonState.Released) result = true;
				break;
			case Buttons.Start:
				if (buttonState.Buttons.Start == ButtonState.Pressed && prevButtonState.Buttons.Start == ButtonState.Released) result = true;
				break;
			case Buttons.Back:
				if (buttonState.Buttons.Back == ButtonState.Pressed && prevButtonState.Buttons.Back == ButtonState.Released) result = true;
				break;
			case Buttons.LeftShoulder:
				if (buttonState.Buttons.LeftShoulder == ButtonState.Pressed && prevButtonState.Buttons.LeftShoulder == ButtonState.Released) result = true;
				break;
			case Buttons.RightShoulder:
				if (buttonState.Buttons.RightShoulder == ButtonState.Pressed && prevButtonState.Buttons.RightShoulder == ButtonState.Released) result = true;
				break;
			}

			return result;
		}
		
		//Check input specifically for a confirmation input. 
		public bool IsEnterButtonPressed ()
		{
			// Under CrossIsEnter the confirm action is read from B and cancel from A; otherwise
			// the two are swapped. Both go through the edge check, so holding the button does not
			// repeat.
			if (game.buttonMeaning == GamePadButtonMeaning.CrossIsEnter)
				return IsButtonPressed (Buttons.B);
			else
				return IsButtonPressed (Buttons.A);
		}
		
		//Check input specifically for a cancel input
		public bool IsBackButtonPressed ()
		{
			if (game.buttonMeaning == GamePadButtonMeaning.CrossIsEnter)
				return IsButtonPressed (Buttons.A);
			else
				return IsButtonPressed (Buttons.B);
		}
                
		//Checks whether the specified button is currently Down or not
		public bool IsButtonDown (Buttons buttons)
		{
			// For the four stick directions, either the D-pad or a left-stick axis beyond 0.5
			// counts as down. For example, Y = -0.6 gives Down, while Y = -0.5 does not, because
			// the test is strict.
			switch (buttons)
			{
			case Buttons.LeftThumbstickDown:
				return ( (buttonState.ThumbSticks.Left.Y < -0.5) || (buttonState.DPad.Down == ButtonState.Pressed) );
			case Buttons.LeftThumbstickUp:
				return ( (buttonState.ThumbSticks.Left.Y > 0.5) || (buttonState.DPad.Up == ButtonState.Pressed) );
			case Buttons.LeftThumbstickLeft:
				return ( (buttonState.ThumbSticks.Left.X < -0.5) || (buttonState.DPad.Left == ButtonState.Pressed) );
			case Buttons.LeftThumbstickRight:
				return ( (buttonState.ThumbSticks.Left.X > 0.5) || (buttonState.DPad.Right == ButtonState.Pressed) );
			case Buttons.A:
				return (buttonState.Buttons.A == ButtonState.Pressed);
			case Buttons.B:
				return (buttonState.Buttons.B == ButtonState.Pressed);
			case Buttons.Start:
				return (buttonState.Buttons.Start == ButtonState.Pressed);
			case Buttons.Back:
				return (buttonState.Buttons.Back == ButtonState.Pressed);
			case Buttons.LeftShoulder:
				return (buttonState.Buttons.LeftShoulder == ButtonState.Pressed);
			case Buttons.RightShoulder:
				return (buttonState.Buttons.RightShoulder == ButtonState.Pressed);
			case Buttons.LeftTrigger:
				return (buttonState.Triggers.Left > 0.5);
			case Buttons.RightTrigger:
				return (buttonState.Triggers.Right > 0.5);
			}

			return false;
	    }
                
		//Checks whether the specified button is currently Up or not
		public bool IsButtonUp (Buttons buttons)
		{
			// For each listed button this is the logical negation of IsButtonDown, with the
			// boundary value 0.5 counting as up. Unlisted buttons return false here as well, so
			// they read as neither up nor down.
			switch (buttons)
			{
			case Buttons.LeftThumbstickDown:
				return ( (buttonState.ThumbSticks.Left.Y >= -0.5) && (buttonState.DPad.Down == ButtonState.Released) );
			case Buttons.LeftThumbstickUp:
				return ( (buttonState.ThumbSticks.Left.Y <= 0.5) && (buttonState.DPad.Up == ButtonState.Released) );
			case Buttons.LeftThumbstickLeft:
				return ( (buttonState.ThumbSticks.Left.X >= -0.5) && (buttonState.DPad.Left == ButtonState.Released) );
			case Buttons.LeftThumbstickRight:
				return ( (buttonState.ThumbSticks.Left.X <= 0.5) && (buttonState.DPad.Right == ButtonState.Released) );
			case Buttons.A:
				return (buttonState.Buttons.A == ButtonState.Released);
			case Buttons.B:
				return (buttonState.Buttons.B == ButtonState.Released);
			case Buttons.Start:
				return (buttonState.Buttons.Start == ButtonState.Released);
			case Buttons.Back:
				return (buttonState.Buttons.Back == ButtonState.Released);
			case Buttons.LeftShoulder:
				return (buttonState.Buttons.LeftShoulder == ButtonState.Released);
			case Buttons.RightShoulder:
				return (buttonState.Buttons.RightShoulder == ButtonState.Released);
			case Buttons.LeftTrigger:
				return (buttonState.Triggers.Left <= 0.5);
			case Buttons.RightTrigger:
				return (buttonState.Triggers.Right <= 0.5);
			}
			
			return false;
		}
		
		//Checks whether the specified key is pressed down or not.
		public bool IsKeyPressed (Keys keys)
		{
			bool result = false;
			// Keyboard snapshots use the same edge test as the pad: the key is down now and was up
			// in the previous snapshot.
			if (keyboardState.IsKeyDown(keys) && prevKeyboardState.IsKeyUp(keys))
				result = true;

			return result;
		}

		public bool IsKeyDown(Keys keys)
		{
			return keyboardState.IsKeyDown(keys);
		}

		public bool IsKeyUp(Keys keys)
		{
			return keyboardState.IsKeyUp(keys);
		}

		public bool CheckLeft (GameTime gameTime)
		{
			// Uses the left-stick threshold and the D-pad through IsButtonDown, so any of the Z
			// key, the Left key, the D-pad or the stick can trigger it.
			if (IsKeyDown(Keys.Z) || IsKeyDown(Keys.Left) || IsButtonDown(Buttons.LeftThumbstickLeft))
				return true;
			else return false;
		}
		
		public bool CheckRight (GameTime gameTime)
		{
			if (IsKeyDown(Keys.X) || IsKeyDown(Keys.Right) || IsButtonDown(Buttons.LeftThumbstickRight))
				return true;
			else return false;
		}
		
		public bool CheckUp (GameTime gameTime)
		{
			if (IsKeyDown(Keys.OemTilde) || IsKeyDown(Keys.Up) || IsButtonDown(Buttons.LeftThumbstickUp))
				return true;
			else return false;
		}
		
		public bool CheckDown (GameTime gameTime)
		{
			if (IsKeyDown(Keys.OemQuestion) || IsKeyDown(Keys.Down) || IsButtonDown(Buttons.LeftThumbstickDown))
				return true;
			else return false;
		}
		
		public float CheckX (GameTime gameTime)
		{
			// Returns a signed horizontal value. Pressing left and right together cancels to 0.
			// With the Left key held and the stick at X = 0.3, the result is -1 + 0.3 = -0.7. With
			// the D-pad and the stick both full left, it is -2.
			float result = 0;
			//keys and dpad
			if (IsKeyDown(Keys.Z) || IsKeyDown(Keys.Left) || buttonState.DPad.Left == ButtonState.Pressed)
				result--;
			if (IsKeyDown(Keys.X) || IsKeyDown(Keys.Right) || buttonState.DPad.Right == ButtonState.Pressed)
				result++;
			
			//joystick
			result += buttonState.ThumbSticks.Left.X;
			
			return result;
		}
		
		/// <summary>
		/// Negative means up, so the stick's Y value is subtracted: a stick pushed fully up (Y = 1)
		/// gives -1, the same sign as the Up key. The range runs from -2 to 2, as in CheckX.
		/// </summary>
		public float CheckY (GameTime gameTime)
		{
			float result = 0;
			//keys and dpad
			if (IsKeyDown(Keys.OemTilde) || IsKeyDown(Keys.Up) || buttonState.DPad.Up == ButtonState.Pressed)
				result--;
			if (IsKeyDown(Keys.OemQuestion) || IsKeyDown(Keys.Down) || buttonState.DPad.Down == ButtonState.Pressed)
				result++;
			
			//joystick	
			result -= buttonState.ThumbSticks.Left.Y;
			
			return result;
		}
		
		public bool CheckRightStickLeft (GameTime gameTime)
		{
			// The right-stick checks read only the analog stick, with a strict 0.5 threshold and
			// no key or D-pad fallback.
			if (buttonState.ThumbSticks.Right.X < -0.5 )
				return true;
			else return false;
		}
		
		public bool CheckRightStickRight (GameTime gameTime)
		{
			if (buttonState.ThumbSticks.Right.X > 0.5 )
				return true;
			else return false;
		}
		
		public bool CheckRightStickDown (GameTime gameTime)
		{
			if (buttonState.ThumbSticks.Right.Y < -0.5 )
				return true;
			else return false;
		}
		
		public bool CheckRightStickUp (GameTime gameTime)
		{
			if (buttonState.ThumbSticks.Right.Y > 0.5 )
				return true;
			else return false;
		}
	}
}
