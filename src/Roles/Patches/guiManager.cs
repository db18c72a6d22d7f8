/*
 * Shows the role text set by ShowRole, toggled by the toggle key, and for the Mage runs a mana
 * pool and timed spells. Each Mage frame counts the boost timers down and calls EndBoosts before
 * the alive check, so a boost that runs out is undone even while the player is dead or outside a
 * level. Only a living player in a level regains mana and casts. Speed and jump boosts change
 * PlayerController fields directly and remember what they added, so EndBoosts and ResetMage take
 * back exactly that, once.
 */
using UnityEngine;

namespace NexusRoles.Roles.Patches
{
    /// <summary>
    /// The overlay object that the plug-in creates on the first scene load. It draws the role
    /// overlay, and for the Mage the mana, the spell list and the spells themselves.
    /// </summary>
    public class guiManager : MonoBehaviour
    {
        private const int HealCost = 1;
        private const int StaminaCost = 1;
        private const int SpeedCost = 2;
        private const int JumpCost = 2;
        private const int OverchargeCost = 3;
        public string text;
        public Color color;
        public bool showGUI;
        /// <summary>
        /// The Mana Regeneration upgrade level; each level takes a second off the regeneration
        /// interval, down to 2 seconds.
        /// </summary>
        public static int manaRegenRate;
        /// <summary>
        /// Spend never lets mana fall below 0, and RegenerateMana adds only while it is under
        /// MageMaxMana.
        /// </summary>
        public int mana;
        /// <summary>
        /// Seconds gathered toward the next mana point. It is held at 0 while mana is full, so
        /// after spending from a full pool a whole interval passes before the first point.
        /// </summary>
        private float manaTimer;
        private float speedBoostLeft;
        private float jumpBoostLeft;
        private float overchargeLeft;
        /// <summary>
        /// 1 means no speed boost is in the controller; any other value is the factor now applied
        /// to its speeds.
        /// </summary>
        private float appliedSpeedMultiplier = 1f;
        private float appliedJumpBonus;
        private bool showSpells;
        private bool manaTop = true;

        public static bool isMage => ClassManager.roleId == 7;

        /// <summary>
        /// Scout's [G] becomes the configured key; Gambler's rolled effects follow its description;
        /// the Savior shows its prompt instead. -1 hides the overlay.
        /// </summary>
        public void ShowRole(int roleId)
        {
            NexusRolesConfig settings = NexusRolesPlugin.Settings;
            if (roleId == -1)
            {
                text = "";
                showGUI = false;
                return;
            }
            string description = roleId == 13
                ? NexusLocalization.SaviorPrompt(settings.SaviorKey.Value, NexusLocalization.IsAllSacrifice(settings.SaviorSacrificeMode.Value), settings.SaviorPartialCostPercent.Value)
                : settings.GetRoleDescription(roleId);
            if (roleId == 9)
            {
                description = description.Replace("[G]", "[" + settings.ScoutKey.Value + "]");
            }
            if (roleId == 3)
            {
                // The effects are read from ClassManager when ShowRole runs, so the text shows
                // whatever was rolled by then.
                description += "\n" + NexusLocalization.GamblerEffect(ClassManager.gamblerPositiveEffect, true) +
                               "\n" + NexusLocalization.GamblerEffect(ClassManager.gamblerNegativeEffect, false);
            }
            text = settings.GetRoleDisplayName(roleId) + "\n" + description + "\n" + NexusLocalization.ContinuePrompt(settings.ToggleKey.Value);
            // Each new role resets visibility to ShowGUIAtStart, whatever the player toggled
            // before.
            showGUI = settings.ShowGUIAtStart.Value;
        }

        public void UpdateManaDisplay()
        {
            manaTop = NexusRolesPlugin.Settings.MageTopManaTop;
        }

        /// <summary>
        /// Ends the running boosts, undoing them, and fills the mana for the next role.
        /// </summary>
        public void ResetMage()
        {
            speedBoostLeft = 0f;
            jumpBoostLeft = 0f;
            // Both timers must be 0 before this call, or EndBoosts would leave the boosts in
            // place. Overcharge changes no controller field, so clearing its timer is enough.
            EndBoosts();
            overchargeLeft = 0f;
            mana = NexusRolesPlugin.Settings.MageMaxMana.Value;
            manaTimer = 0f;
            showSpells = false;
            UpdateManaDisplay();
        }

        private void Update()
        {
            NexusRolesConfig settings = NexusRolesPlugin.Settings;
            // The toggle key works for every role, ahead of the Mage check.
            if (Input.GetKeyDown(settings.ToggleKey.Value))
            {
                showGUI = !showGUI;
            }
            if (!isMage)
            {
                return;
            }
            if (Input.GetKeyDown(settings.ShowSpellsKey.Value))
            {
                showSpells = !showSpells;
            }
            speedBoostLeft -= Time.deltaTime;
            jumpBoostLeft -= Time.deltaTime;
            overchargeLeft -= Time.deltaTime;
            EndBoosts();

            // While the player is dead or outside a level, the mana timer does not advance and no
            // key casts.
            if (!ClassManager.LocalPlayerAliveInLevel())
            {
                return;
            }
            PlayerAvatar player = PlayerAvatar.instance;
            RegenerateMana(settings.MageMaxMana.Value);
            // This is read before this frame's keys, and Overcharge is checked last, so spells
            // cast in the same frame as Overcharge are not boosted.
            float overcharge = overchargeLeft > 0f ? settings.MageOverchargeMultiplier.Value : 1f;
            if (Input.GetKeyDown(settings.HealKey.Value) && Spend(HealCost))
            {
                // With a heal of 10 and a factor of 1.25, the result 12.5 rounds to the even 12.
                player.playerHealth.Heal(Mathf.RoundToInt(settings.MageHealAmount.Value * overcharge));
            }
            if (Input.GetKeyDown(settings.StaminaKey.Value) && Spend(StaminaCost))
            {
                PlayerController.instance.EnergyCurrent = PlayerController.instance.EnergyStart;
            }
            if (Input.GetKeyDown(settings.SpeedKey.Value) && Spend(SpeedCost))
            {
                // A running boost only gets its time back, so boosts never stack.
                if (speedBoostLeft <= 0f)
                {
                    // The factor is stored at cast time, so EndBoosts divides by the value that
                    // was applied even if the setting changes during the boost.
                    appliedSpeedMultiplier = settings.MageSpeedMultiplier.Value;
                    MultiplySpeed(appliedSpeedMultiplier);
                }
                // A recast sets the remaining time instead of adding to it: 10 seconds at factor 2
                // gives 20 seconds, even if more time was left.
                speedBoostLeft = settings.MageSpeedBoostDurationSeconds.Value * overcharge;
            }
            if (Input.GetKeyDown(settings.JumpKey.Value) && Spend(JumpCost))
            {
                if (jumpBoostLeft <= 0f)
                {
                    appliedJumpBonus = settings.MageJumpForceBonus.Value;
                    PlayerController.instance.JumpForce += appliedJumpBonus;
                }
                jumpBoostLeft = settings.MageJumpBoostDurationSeconds.Value * overcharge;
            }
            if (Input.GetKeyDown(settings.OverchargeKey.Value) && Spend(OverchargeCost))
            {
                // The Overcharge time itself is not scaled, and a recast restarts it.
                overchargeLeft = settings.MageOverchargeDurationSeconds.Value;
            }
        }

        private void RegenerateMana(int maxMana)
        {
            if (mana >= maxMana)
            {
                manaTimer = 0f;
                return;
            }
            manaTimer += Time.deltaTime;
            // Level 3 gives 7 seconds; level 9 would give 1, which is raised to 2.
            float interval = Mathf.Max(2f, 10f - manaRegenRate);
            if (manaTimer >= interval)
            {
                // Subtracting keeps the extra time for the next point, and at most one point is
                // added per frame.
                manaTimer -= interval;
                mana++;
            }
        }

        /// <summary>
        /// Too little mana spends nothing and casts nothing.
        /// </summary>
        private bool Spend(int cost)
        {
            if (mana < cost)
            {
                return false;
            }
            mana -= cost;
            return true;
        }

        /// <summary>
        /// Undoes each boost whose time has run out, once.
        /// </summary>
        private void EndBoosts()
        {
            if (speedBoostLeft <= 0f && appliedSpeedMultiplier != 1f)
            {
                // Dividing by the stored factor undoes it: a MoveSpeed of 4 boosted by 1.5 to 6
                // goes back to 4.
                MultiplySpeed(1f / appliedSpeedMultiplier);
                appliedSpeedMultiplier = 1f;
            }
            if (jumpBoostLeft <= 0f && appliedJumpBonus != 0f)
            {
                PlayerController.instance.JumpForce -= appliedJumpBonus;
                appliedJumpBonus = 0f;
            }
        }

        /// <summary>
        /// Walk, sprint and crouch speeds are scaled by the same factor, so both the boost and its
        /// undo touch all three.
        /// </summary>
        private static void MultiplySpeed(float multiplier)
        {
            PlayerController controller = PlayerController.instance;
            controller.MoveSpeed *= multiplier;
            controller.SprintSpeed *= multiplier;
            controller.CrouchSpeed *= multiplier;
        }

        private void OnGUI()
        {
            // GUI.color is set before every label, so the role text, the mana and the spell list
            // all share the role color.
            GUI.color = color;
            if (showGUI && !string.IsNullOrEmpty(text))
            {
                GUI.Label(new Rect(Screen.width / 2f - 300f, Screen.height / 2f - 100f, 600f, 200f), text);
            }
            if (!isMage)
            {
                return;
            }
            NexusRolesConfig settings = NexusRolesPlugin.Settings;
            string manaText = NexusLocalization.Text("Mana", "Мана", "Мана") + ": " + mana + "/" + settings.MageMaxMana.Value;
            // At the left, the mana sits under the stamina bar of the HUD.
            GUI.Label(manaTop ? new Rect(Screen.width / 2f - 50f, 10f, 200f, 30f) : new Rect(20f, 120f, 200f, 30f), manaText);
            if (showSpells)
            {
                GUI.Label(new Rect(20f, 160f, 400f, 200f), string.Join("\n",
                    Spell(settings.HealKey.Value, NexusLocalization.Text("Heal", "Лечение", "Лікування"), HealCost),
                    Spell(settings.StaminaKey.Value, NexusLocalization.Text("Stamina refill", "Восполнение выносливости", "Відновлення витривалості"), StaminaCost),
                    Spell(settings.SpeedKey.Value, NexusLocalization.Text("Speed boost", "Ускорение", "Прискорення"), SpeedCost),
                    Spell(settings.JumpKey.Value, NexusLocalization.Text("Jump boost", "Усиленный прыжок", "Посилений стрибок"), JumpCost),
                    Spell(settings.OverchargeKey.Value, NexusLocalization.Text("Overcharge", "Перегрузка", "Перевантаження"), OverchargeCost)));
            }
        }

        private static string Spell(KeyCode key, string name, int cost)
        {
            // The key shows as its KeyCode name, such as [H], followed by the spell name, its cost
            // and the word for mana.
            return "[" + key + "] " + name + " - " + cost + " " + NexusLocalization.Text("mana", "маны", "мани");
        }
    }
}
