/*
 * Fades a tile occupant's visuals in and out through an "_invisibility" float on every renderer's
 * material, and offers helpers to set or tween other material floats and colors. SetVisible first
 * rejects changes that must not happen (player units, bosses or elites waiting for their intro, AI
 * units about to attack the hero's tile), then kills pending tracked tweens, toggles the feedback
 * children, reports the change to Managers.U and starts the fade. Float tweens are kept in one
 * list so a later visibility change can stop them before starting new ones.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Renrovio;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using UnityEngine;

public class TileContent : MonoBehaviour {

    public GameObject visuals;
    public GameObject colider;
    public List<Renderer> renderers = null;
    public Transform feedbackHolder;
    public bool isVisible = false;
    private List<TweenerCore<float, float, FloatOptions>> tweens;

    /// <summary>
    /// Both casts yield null unless this component is the matching subclass, and SetVisible does
    /// nothing when neither applies.
    /// </summary>
    public Unit unit => this as Unit;
    public DestructibleObject destructibleObject => this as DestructibleObject;

    private void Awake() {
        tweens = new List<TweenerCore<float, float, FloatOptions>>();
    }

    public void SetVisible(bool active, bool instant = false) {
        if (unit == null && destructibleObject == null) return;
        // A repeat call with the same state is ignored unless instant, so an instant call can
        // force the state even when isVisible already matches.
        if (!instant && isVisible == active)       return;
        if (unit != null) {
            if (unit.player != null)       return;
            // A boss or elite with an intro animation cannot be hidden before the intro starts,
            // unless it is flagged invisible beforehand; a flagged one cannot be shown until the
            // intro starts.
            if (!active && unit.isBossOrElite && unit.data.hasIntroAnim && !unit.data.invisibleBeforeBossAnim && !Managers.U.startedBossIntro) return;
            if (active && unit.isBossOrElite && unit.data.invisibleBeforeBossAnim && !Managers.U.startedBossIntro) return;
            // An AI unit that plays next turn with the hero inside its attack zone is kept
            // visible.
            if (!active) if (unit.ai != null) if (unit.ai.attackZone.Contains(Managers.HERO.tile) && unit.ai.playNextTurn) return;
        }

        // Pending fades are killed without completing them, so an earlier fade does not run on
        // over the new state.
        tweens.ForEach(tween => tween.Kill(false));
        tweens.Clear();

        isVisible = active;

        feedbackHolder.Children().ForEach(f => f.SetActive(active));

        if (unit != null) {
            Managers.U.UnitChangedVisibility(unit, active);

            if (!active) unit.animState = Unit.AnimState.IDLE;
            (active ? unit.OnSetVisible : unit.OnSetInvisible).Invoke();

            if (unit?.spawnedProtectionFX != null) unit.spawnedProtectionFX.SetActive(isVisible);
        }
        else if (destructibleObject != null) {
            Managers.U.NonUnitTargetableChangedVisibility(destructibleObject, active);
        }

        if (active) {
            // Visuals are enabled at full invisibility (1) and then fade to 0 over 0.1 s.
            visuals.SetActive(true);
            SetMaterialParam("_invisibility", 1);
            TweenMaterialParamTo("_invisibility", 0, .1f);
        }
        else {
            // An instant hide disables visuals at once; otherwise each renderer fades from 0 to 1
            // with its tween chained to ThenDisable(visuals).
            if (instant) visuals.SetActive(false);
            else {
                SetMaterialParam("_invisibility", 0);
                renderers.ForEach(r =>
                    tweens.Add(r.TweenMaterialParamTo("_invisibility", 1).ThenDisable(visuals))
                );
            }
        }
    }

    /// <summary>
    /// Records each renderer's current value, sets the new one, and after duration writes the
    /// recorded values back by index.
    /// </summary>
    public void SetMaterialParam(string paramName, float value, float duration) {
        renderers.RemoveObjectNull();
        List<float> originalValues = renderers.Select(r => r.material.GetFloat(paramName)).ToList();
        renderers.ForEach(r => r.material.SetFloat(paramName, value));
        this.Wait(duration, () => {
            this.For(renderers.Count,  i          => renderers[i].material.SetFloat(paramName, originalValues[i]));
        });
    }

    public void TweenMaterialParamTo(string paramName, float value, float duration, Style style = default(Style)) {
        renderers.RemoveObjectNull();
        // Nothing is queued when every renderer is already about at the target; otherwise the
        // tweens are tracked so SetVisible can kill them.
        if (renderers.All(r => r.material.GetFloat(paramName).IsAbout(value))) return;
        renderers.ForEach(r => tweens.Add(r.TweenMaterialParamTo(paramName, value, duration, style)));
    }

    public void SetMaterialParam(string paramName, float value) {
        if (renderers == null) return;
        renderers.RemoveObjectNull();
        renderers.ForEach(r => r.material.SetFloat(paramName, value));
    }

    public void SetMaterialColor(string paramName, Color color) {
        if (renderers == null) return;
        // A single missing renderer cancels the whole color change, where the float setters prune
        // nulls instead.
        if (renderers.Any(r => r == null)) return;
        renderers.ForEach(r => r.material.SetColor(paramName, color));
    }

    /// <summary>
    /// Reads the color from the first renderer only and returns black when the list or that first
    /// entry is null.
    /// </summary>
    public Color GetMaterialColor(string paramName) {
        if (renderers == null || renderers.First() == null) return Color.black;
        return renderers.First().material.GetColor(paramName);
    }

    public void TweenMaterialColorTo(string paramName, Color color, float duration, Style style = default(Style)) {
        renderers.RemoveObjectNull();
        if (renderers.All(r => r.material.GetColor(paramName) == color)) return;
        // These color tweens are not added to tweens, so SetVisible does not kill them.
        renderers.ForEach(r => r.material.TweenColorTo(paramName, color, duration, style));
    }
}
