/*
 * Routes input for the whole game. The PlayerInput callback methods, which take a CallbackContext,
 * filter by phase and forward to the top InputLayer, meaning the layer mapped from the highest
 * Layer value in activeLayers. The class also tracks pointer versus directional mode and the
 * current control scheme. It turns raw stick and key vectors into 8-way grid steps rotated by the
 * combat camera, with repeats while a direction is held. Each frame, Update refreshes the control
 * scheme, the pointer timing and the held-move repeat, then re-sends the scroll, zoom and orient
 * values last stored by their callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class InputManager : MonoBehaviour
{
    #region variables

        #region definitions

            public UnityEvent OnChangeInputLayer;
            public UnityEvent<ControlScheme> OnChangeControlScheme;
            public UnityEvent<bool> OnChangePointerMode;

            public InputManagerData data;

        #endregion
        #region states

            public bool editState;
            public bool pointerEnabled;
            public ControlScheme controlScheme;
            /// <summary>
            /// Order in this list does not matter. Only the enum values decide which layer is on
            /// top.
            /// </summary>
            public List<Layer> activeLayers;
            public bool editStateInputs;

        #endregion
        #region pointerState

            /// <summary>
            /// pointDuration counts how long the pointer has moved on consecutive frames.
            /// pointerIsWakingUp blocks pointer input until that duration is long enough.
            /// </summary>
            public float pointDuration;
            public bool pointerMovedThisFrame;
            public bool pointerIsWakingUp;
        
        #endregion
        #region MoveState

            /// <summary>
            /// processedMove is the last snapped direction. lastMove is the Time.time of the last
            /// applied step. moveIsHeld records whether that step was a hold repeat, which decides
            /// which delay applies next.
            /// </summary>
            public Vector2Int processedMove;
            public float lastMove;
            public bool moveIsHeld;
        
        #endregion
        #region other

            /// <summary>
            /// These continuous values keep the last value written by their callbacks. Update
            /// re-sends them every frame until a new value arrives.
            /// </summary>
            public float scroll;
            public bool panCameraEnabler;
            public float zoom;
            public float orient;
            public bool orientCameraEnabler;
            public PlayerInput playerInput;
            public InputLayer combat;
            public InputLayer dialogue;
            public InputLayer powerSelect;
            public InputLayer pause;
            public InputLayer settings;
            public InputLayer merchant;
            public InputLayer cheats;
            public InputLayer titleScreen;
            public InputLayer cutscene;
            public InputLayer uiPrompt;
            public InputLayer credits;
            public GameObject selected => EventSystem.current?.currentSelectedGameObject;
        
            /// <summary>
            /// A new list is built on every access. Standby and BugReporter have no entry.
            /// </summary>
            public List<InputLayer> inputLayers => new List<InputLayer>{combat, dialogue, powerSelect, pause, settings, merchant, cheats, titleScreen, cutscene, uiPrompt, credits};
        
            private static InputManager _instance;

        #endregion
    #endregion
    #region enums

        public enum Direction
        {
            Right,
            UpRight,
            Up,
            UpLeft,
            Left,
            DownLeft,
            Down,
            DownRight
        }
        public enum ControlScheme
        {
            None,
            Mouse,
            Keyboard,
            Gamepad
        }
        public enum Layer
        {
            None,
            Combat,
            Credits,
            Merchant,
            TitleScreen,
            PowerSelect,
            Dialogue,
            Cutscene,
            UIPrompt,
            Pause,
            Settings,
            BugReporter,
            Standby,
            Cheats
        }
        
    #endregion
    #region Instances

        public static InputManager instance
        {
            // Lazily finds a scene instance if Awake has not yet assigned one.
            get => _instance ?? (_instance = FindObjectOfType<InputManager>());
        }

    #endregion

    #region methods      

        #region core

            public void Awake()
            {
                if (_instance == null)
                {
                    _instance = this;
                }

                // Duplicates are destroyed, so the first instance stays the one reached through
                // instance.
                if(_instance != this)
                {
                    Destroy(gameObject);
                }
                
                // Unity only keeps root objects with DontDestroyOnLoad, so the object is
                // unparented first.
                transform.parent = null;
                DontDestroyOnLoad(this);
            }

            public void Start()
            {
                // The game starts in pointer mode.
                SetPointerMode(true);
            }

            public void Update()
            {
                UpdateControlScheme();
                UpdateMousePointer();
                TryHoldMove();

                TopLayer()?.Scroll(scroll);
                TopLayer()?.ZoomCamera(zoom);
                TopLayer()?.OrientCamera(orient);
            }

        #endregion
        #region pointer

            public void SetPointerMode(bool active)
            {
                // Returning early on no change keeps OnChangePointerMode and the cursor update
                // firing only on real transitions.
                if (pointerEnabled == active) return;

                pointerEnabled = active;
                OnChangePointerMode.Invoke(active);

                if (pointerEnabled) Managers.UI.cursorHolder.UpdateCursor();
                else Managers.UI.cursorHolder.HideCursor();
            }

            public void UpdateControlScheme()
            {
                // One Input System scheme splits in two. Mouse & Keyboard counts as Mouse or
                // Keyboard depending on pointerEnabled.
                var newControlScheme = playerInput.currentControlScheme switch
                {
                    "Mouse & Keyboard" => pointerEnabled ? ControlScheme.Mouse : ControlScheme.Keyboard,
                    "Gamepad" => ControlScheme.Gamepad,
                    _ => ControlScheme.None
                };

                if (newControlScheme == controlScheme) return;
                // While the pointer is waking up, the switch to Mouse is held back, so the scheme
                // stays Keyboard until TryWakeUpMousePointer clears the flag.
                if (newControlScheme == ControlScheme.Mouse && pointerIsWakingUp) return;

                controlScheme = newControlScheme;
                OnChangeControlScheme.Invoke(newControlScheme);
            }

            public void UpdateMousePointer()
            {
                // Point sets the flag and every Update clears it, so a single frame without
                // movement resets pointDuration to zero.
                if (pointerMovedThisFrame) pointDuration += Time.deltaTime;
                else pointDuration = 0;
                pointerMovedThisFrame = false;
            }
            /// <summary>
            /// Returns whether pointer motion should reach the layers. Leaving Mouse starts a
            /// wake-up, which then needs pointDuration to reach pointerWakingUpDuration. Example:
            /// with 0.2, the pointer must keep moving every frame for 0.2 seconds before Point goes
            /// through, so a brief nudge is ignored.
            /// </summary>
            public bool TryWakeUpMousePointer()
            {
                if (pointerEnabled) return true;
                if (controlScheme != ControlScheme.Mouse) pointerIsWakingUp = true;

                if (!pointerIsWakingUp) return true;

                if (pointDuration < data.pointerWakingUpDuration) return false;

                pointerIsWakingUp = false;
                return true;
            }

            /// <summary>
            /// When the scheme is not Mouse, a click turns the pointer on at once and returns true.
            /// Click then swallows that first click.
            /// </summary>
            public bool TryForceWakeUpMouseCursor()
            {
                if (controlScheme == ControlScheme.Mouse) return false;

                SetPointerMode(true);
                pointerIsWakingUp = false;
                return true;
            }
            

        #endregion
        #region inputlayers

            public void SetLayerActive(Layer l, bool active = true)
            {
                // Requesting the current state does nothing, so listeners and sound updates only
                // run on real changes.
                if (activeLayers.Contains(l) == active) return;

                if (active) activeLayers.AddUnique(l);
                else activeLayers.Remove(l);
                
                // Every layer is told about the change and checks for itself whether it is now on
                // top.
                inputLayers.ForEach(il => il.OnLayerChange());
                OnChangeInputLayer.Invoke();

                Managers.SOUND?.FMODUpdateMenuIsOpen();
                Managers.SOUND?.FMODUpdateGameIsPaused();
                
                CursorManager.UpdateCursorLock();
            }

            public bool IsTopLayer(InputLayer il)
            {
                return TopLayer() == il;
            }
            /// <summary>
            /// Example: with {Combat, Pause} active, Pause (9) wins over Combat (1). With Standby
            /// active and nothing higher, the result is null, so every input is dropped.
            /// BugReporter logs a warning and also gives null.
            /// </summary>
            public InputLayer TopLayer()
            {
                if (activeLayers.None()) return null;
                return GetInputLayer(activeLayers.Max());
            }
    
            public InputLayer GetInputLayer(Layer l)
            {
                return l switch
                {
                    Layer.None => null,
                    Layer.Combat => combat,
                    Layer.Dialogue => dialogue,
                    Layer.PowerSelect => powerSelect,
                    Layer.Pause => pause,
                    Layer.Settings => settings,
                    Layer.Merchant => merchant,
                    Layer.Cheats => cheats,
                    Layer.TitleScreen => titleScreen,
                    Layer.Cutscene => cutscene,
                    Layer.UIPrompt => uiPrompt,
                    Layer.Credits => credits,
                    
                    Layer.Standby => null,
                    
                    _ => InputLayerNotFound(l)
                };
            }
            public InputLayer InputLayerNotFound(Layer l)
            {
                Debug.LogWarning($"layer not found : {l}");
                return null;
            }
            
        #endregion
        #region Inputs

            public void Point(InputAction.CallbackContext context)
            {
                pointerMovedThisFrame = true;

                if (!TryWakeUpMousePointer()) return;
                // While the orient modifier is held in combat, pointer moves are not forwarded, so
                // hover stays put during camera rotation.
                if(orientCameraEnabler && TopLayer() == combat) return;
                
                if(context.performed) TopLayer()?.Point(context.ReadValue<Vector2>());
            }
            public void Click(InputAction.CallbackContext context)
            {
                // A click that woke the cursor is consumed and never reaches the layer.
                if(TryForceWakeUpMouseCursor()) return;
                if(context.performed) TopLayer()?.Click();
                if(context.canceled) TopLayer()?.ClickUp();
            }
            public void Move(InputAction.CallbackContext context)
            {
                Vector2 value = context.ReadValue<Vector2>();
                
                if (panCameraEnabler)TopLayer()?.PanCamera(value);
                // While the pan modifier is held, moves pan the camera. The canceled phase still
                // reaches SetMove so processedMove returns to zero on release.
                if (!panCameraEnabler || context.canceled) SetMove(context);
            }
            public void Submit(InputAction.CallbackContext context)
            {
                if(context.performed) TopLayer()?.Submit();
                if(context.canceled) TopLayer()?.SubmitUp();
            }
            public void Cancel(InputAction.CallbackContext context)
            {
                if(context.performed) TopLayer()?.Cancel();
                if(context.canceled) TopLayer()?.CancelUp();
            }
            public void Escape(InputAction.CallbackContext context)
            {
                if(context.performed) TopLayer()?.Escape();
                if(context.canceled) TopLayer()?.EscapeUp();
            }
            public void Menu(InputAction.CallbackContext context)
            {
                if(context.performed) TopLayer()?.Menu();
            }
            public void ViewBuild(InputAction.CallbackContext context)
            {
                if(context.performed) TopLayer()?.ViewBuild();
            }
            public void NextEnemy(InputAction.CallbackContext context)
            {
                if(context.performed) TopLayer()?.NextEnemy();
            }
            public void PreviousEnemy(InputAction.CallbackContext context)
            {
                if(context.performed) TopLayer()?.PreviousEnemy();
            }
            public void ResetToHero(InputAction.CallbackContext context)
            {
                if(context.performed) TopLayer()?.ResetToHero();
            }
            public void Wait(InputAction.CallbackContext context)
            {
                if(context.performed) TopLayer()?.Wait();
            }
            public void Scroll(InputAction.CallbackContext context)
            {
                // Only the vertical wheel axis is used.
                scroll = context.ReadValue<Vector2>().y;
            }
            public void Cheat(InputAction.CallbackContext context)
            {
                if(context.performed) TopLayer()?.Cheat();
            }
            public void PanCamera(InputAction.CallbackContext context)
            {
                if (context.performed)
                {
                    TopLayer()?.PanCamera(
                        context.ReadValue<Vector2>().RotateDegrees(GetCameraOrientOffset())
                    );
                }
            }
            public void PanCameraEnabler(InputAction.CallbackContext context)
            {
                if(context.performed) panCameraEnabler = true;
                if(context.canceled) panCameraEnabler = false;
            }
            
            public void ZoomCamera(InputAction.CallbackContext context)
            {
                zoom = context.ReadValue<Vector2>().y;
            }
            public void OrientCamera(InputAction.CallbackContext context)
            {
                orient = context.ReadValue<float>();
            }
            public void OrientCameraEnabler(InputAction.CallbackContext context)
            {
                if(context.performed) orientCameraEnabler = true;
                if(context.canceled) orientCameraEnabler = false;
            }
        
        

        #endregion
        #region move

            public void SetMove(InputAction.CallbackContext context)
            {
                // Sticks snap the camera offset to 45 degrees, other controls to 90 degrees.
                var isLeftStick = context.control.name.Contains("Stick");
                var move = ProcessMoveVector(context.ReadValue<Vector2>(), isLeftStick);

                if (move == processedMove) return;

                // Example without ignoreDirectionChange: going from (1,0) to (1,1) applies only
                // the changed axis, (0,1). Going from (1,1) to (0,1) applies (0,0), which only
                // resets the timers. With ignoreDirectionChange, only starts and releases apply. A
                // direction change just updates processedMove, which the next hold repeat uses.
                if (data.ignoreDirectionChange) { if (move == Vector2Int.zero || processedMove == Vector2Int.zero ) ApplyMove(move);}
                else ApplyMove(new Vector2Int(move.x == processedMove.x ? 0 : move.x, move.y == processedMove.y ? 0 : move.y));

                processedMove = move;
            }
            public void TryHoldMove()
            {
                if(!data.moveOnHoldDirection) return;
                if(processedMove == Vector2Int.zero) return;
                
                // The first repeat waits firstMoveDelay after lastMove. Later repeats wait
                // heldMoveDelay.
                if(moveIsHeld ? data.heldMoveDelay.SecondsPassedSince(lastMove) : data.firstMoveDelay.SecondsPassedSince(lastMove))
                { 
                    ApplyMove(processedMove, true);
                }
            }
            
            public void ApplyMove(Vector2Int move, bool setHeld = false)
            {
                // A zero move is not sent to the layer, but it still restarts the timing and
                // clears the held state.
                if(move != Vector2Int.zero) TopLayer()?.Move(move);
                
                lastMove = Time.time;
                moveIsHeld = setHeld;
            }
            public Vector2Int ProcessMoveVector(Vector2 rawValue, bool isleftStick)
            {
                //deadzone
                if (rawValue.magnitude < .5f) return Vector2Int.zero;
            
                //rotation
                float angle = Vector2.SignedAngle(Vector2.right,rawValue);
                int multiple = isleftStick ? 45 : 90;
                // The camera offset is rounded to the snap size before being added. Example: in
                // combat with camera orientation 0 and secretOffset 0.1, the offset is -44.9. A
                // stick turns that into -45, so pushing up (90) becomes 45, which is UpRight.
                angle += (GetCameraOrientOffset() / multiple).Round() * multiple;
            
                //return
                return ToVector(ToDirection(angle));
            }
            public float GetCameraOrientOffset()
            {
                // Outside combat, input is not rotated.
                if (TopLayer() != combat) return 0;

                var orientOffset = -45f;
                var cameraOrient = - (Managers.CAM?.GetOrientation() ?? 0);
                // The ±0.1 keeps the sum off an exact midpoint. Without it, -45 divided by 90
                // would sit exactly at -0.5, and the direction would depend on how Round handles
                // ties.
                var secretOffset = data.secretOffset;
                return orientOffset + cameraOrient + secretOffset;
            }

            public Direction ToDirection(float angle)
            {
                var d = (Direction)((angle / 45f).Round() % 8);
                // C# remainder keeps the sign, so negative results are wrapped. Example: -90 gives
                // -2, and adding 8 gives 6, which is Down. 360 gives 8 % 8 = 0, which is Right.
                if(d < 0) d += 8;
                return d;
            }

            public Vector2Int ToVector(Direction direction)
            {
                return direction switch
                {
                    Direction.Right => new Vector2Int(1, 0),
                    Direction.UpRight => new Vector2Int(1, 1),
                    Direction.Up => new Vector2Int(0, 1),
                    Direction.UpLeft => new Vector2Int(-1, 1),
                    Direction.Left => new Vector2Int(-1, 0),
                    Direction.DownLeft => new Vector2Int(-1, -1),
                    Direction.Down => new Vector2Int(0, -1),
                    Direction.DownRight => new Vector2Int(1, -1),
                    _ => new Vector2Int(0,0)
                };
            }

            #endregion

    #endregion
}
