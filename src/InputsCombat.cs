/*
 * Combat board layer. Pointer positions become hovered tiles through raycasts; directional moves
 * step the hovered tile with the tile cursor shown. Camera pan, zoom and orient go to
 * Managers.CAM. Point stores the ray that PointerRaycast reuses, and panWithPointer records
 * whether the current pan was started by the pointer.
 */
using System.Linq;
using Renrovio;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.EventSystems;

public class InputsCombat : InputLayer
{
    #region unity events

        public override void Update()
        {
            // base.Update is not called, so this layer never auto-scrolls.
            if (Managers.INPUT.pointerEnabled && Managers.INPUT.IsTopLayer(this)){
                
                // In free move, hover is recomputed from the current mouse position every 10
                // frames even when the mouse is still.
                if ((Managers.B?.freeMove ?? false) && Time.frameCount % 10 == 0)
                {
                    Point(Input.mousePosition);
                }
            }
        }

        public override void OnLayerChange()
        {
            base.OnLayerChange();
            
            // On becoming top with the pointer active, hover is synced to the mouse's current
            // position.
            if (Managers.INPUT.TopLayer() == this &&  Managers.INPUT.pointerEnabled)
            {
                Managers.CONTROLS.HoverPos(GetPointerHoveredPos(Input.mousePosition));
            }

            if (Managers.INPUT.TopLayer() != this)
            {
                if(Managers.UI?.precisionCursor != null) Managers.UI?.precisionCursor?.SetActive(false);
            }
        }
    #endregion
    #region combat   
        
            /// <summary>
            /// Set by GetPointerHoveredPos and read by PointerRaycast, so it always holds the
            /// latest point.
            /// </summary>
            private Ray ray;
            bool panWithPointer;
            
            public override void Point(Vector2 value)
            {
                Managers.CONTROLS.HoverPos(GetPointerHoveredPos(value));
                SetTileCursor(false);
                UpdatePointerCameraPan(value);

                base.Point(value);
            }
            /// <summary>
            /// Unlike the base class, clicks here do not touch pointer mode.
            /// </summary>
            public override void Click()
            {
                Managers.CONTROLS.ClickTile();
            }
            public override void Move(Vector2Int value)
            {
                Managers.CONTROLS.MoveHoveredPos(value);
                SetTileCursor(true);
                SetCameraPan(false);

                base.Move(value);
            }

            public override void Submit()
            {
                Managers.CONTROLS.ClickTile();
            }
            public override void ResetToHero()
            {
                Managers.CONTROLS.ResetHoveredPos();
            }
            public override void Wait()
            {
                Managers.UI.hUD.Wait();
            }
            public override void NextEnemy()
            {
                base.NextEnemy();
                Managers.CONTROLS.HoverNextEnemy();
            }
            public override void PreviousEnemy()
            {
                base.PreviousEnemy();
                Managers.CONTROLS.HoverNextEnemy(true);
            }
            public override void PanCamera(Vector2 value)
            {
                Managers.CAM.currentFarSightOffset = value.ToWorld();
            }
            public override void ZoomCamera(float value)
            {
                Managers.CAM.Scroll(value);
            }

            public override void OrientCamera(float value)
            {
                Managers.CAM.AddOrientation(value);
            }

            public Vector2Int GetPointerHoveredPos(Vector2 screenPos)
            {
                ray = Camera.main.ScreenPointToRay(screenPos);
                // Intersects the ray with the plane y = 0. Example: origin y 10 and direction y
                // -0.5 give a distance of 20.
                var hoveredMousePosition = ray.origin + ray.direction * (-ray.origin.y/ray.direction.y);
                

                // Priority order: an interactible, resolved to its tile nearest the ground point,
                // then an enemy's tile, then the ground tile under the ray.
                var eventTrigger = PointerRaycast("Interactibles")?.GetComponent<EventTrigger>();
                if (eventTrigger != null)
                {
                    return eventTrigger.tiles.WithLowest(t => t.worldPos.SqrDistanceTo(hoveredMousePosition)).pos;
                }
                
                var enemy = PointerRaycast("Enemies")?.GetComponents<MonoBehaviour>().OfType<ITargetableEntity>().FirstOrDefault();
                if (enemy?.GetTile() != null)
                {
                    return enemy.GetTile().pos;
                }

                return hoveredMousePosition.ToPos();
            }

            public Transform PointerRaycast(string layer)
            {
                Physics.Raycast(ray, out RaycastHit hit, 100, LayerMask.GetMask(layer));
                // Returns the parent of the collider that was hit, or null when nothing is hit
                // within 100 units on that layer.
                return hit.transform?.parent;
            }

            public void SetTileCursor(bool active)
            {
                BoardManager board = Managers.B;
                if (board == null) return;

                var tileCursor = board.tileCursor;
                if (tileCursor == null) return;

                tileCursor.SetActive(active);
            }
            
            public void UpdatePointerCameraPan(Vector2 value)
            {
                // Being near the screen edge, or holding the pan modifier, turns panning on.
                if (value.NearScreenEdge() || Managers.INPUT.panCameraEnabler)
                {
                    SetCameraPan(true);
                    return;
                }
                
                // Panning is reset only when the pointer started it and camera reset is not
                // disabled.
                if(panWithPointer && !Managers.CAM.disableCameraReset) SetCameraPan(false);
            }
            public void SetCameraPan(bool active)
            {
                // Panning sets a unit-length offset along the camera's forward direction. Turning
                // it off sets zero.
                Managers.CAM.currentFarSightOffset = active ? Managers.CAM.GetRawForwardOffset().WithMagnitude(1) : Vector3.zero;
                panWithPointer = active;
            }

    #endregion
}
