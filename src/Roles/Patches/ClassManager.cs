using UnityEngine;

namespace NexusRoles.Roles.Patches
{
    /// <summary>
    /// Holds the local player's role and makes its stat changes. The multipliers and bonuses of the
    /// current role are kept, so that the next role first undoes exactly what this one did.
    /// </summary>
    public static class ClassManager
    {
        /// <summary>
        /// The role id of NexusLocalization.RoleName; -1 is no role.
        /// </summary>
        public static int roleId = -1;
        /// <summary>
        /// The Gambler's rolled stats, numbered as GamblerEffect numbers them; -1 when not rolled.
        /// </summary>
        public static int gamblerPositiveEffect = -1;
        public static int gamblerNegativeEffect = -1;
        private static float speedMultiplier = 1f;
        private static float staminaMultiplier = 1f;
        private static float healthMultiplier = 1f;
        private static float strengthMultiplier = 1f;
        private static float jumpMultiplier = 1f;
        private static float grabRangeMultiplier = 1f;
        private static float sprintRechargeMultiplier = 1f;
        private static float staminaBonus;
        private static float strengthBonus;
        private static float jumpBonus;

        public static bool isTank => roleId == 2;
        public static bool isReaper => roleId == 8;
        public static bool isScout => roleId == 9;
        public static bool isEngineer => roleId == 11;
        public static bool isSavior => roleId == 13;

        /// <summary>
        /// Roles act only while the local player is alive in a level, not in the shop or a menu.
        /// </summary>
        public static bool LocalPlayerAliveInLevel()
        {
            PlayerAvatar player = PlayerAvatar.instance;
            return player != null && player.playerHealth.health > 0 && SemiFunc.RunIsLevel() && !SemiFunc.RunIsShop();
        }

        public static void AssignRole(System.Random random)
        {
            SetRole(NexusRolesPlugin.Settings.GetSelectedRoleId(random), random);
        }

        /// <summary>
        /// Undoes the previous role, then makes the changes of the new one and shows it. -1 leaves
        /// no role and no overlay.
        /// </summary>
        public static void SetRole(int newRoleId, System.Random random)
        {
            ClearRole();
            roleId = newRoleId;
            NexusRolesConfig settings = NexusRolesPlugin.Settings;
            switch (roleId)
            {
                case 1:
                    speedMultiplier = settings.RunnerSpeedMultiplier.Value;
                    staminaMultiplier = settings.RunnerStaminaMultiplier.Value;
                    break;
                case 2:
                    healthMultiplier = settings.TankHealthMultiplier.Value;
                    speedMultiplier = settings.TankSpeedMultiplier.Value;
                    break;
                case 3:
                    // The negative stat is drawn from the four that the positive one left.
                    gamblerPositiveEffect = random.Next(5);
                    gamblerNegativeEffect = (gamblerPositiveEffect + 1 + random.Next(4)) % 5;
                    SetGamblerEffect(gamblerPositiveEffect, true);
                    SetGamblerEffect(gamblerNegativeEffect, false);
                    break;
                case 4:
                    strengthMultiplier = settings.StrongmanStrengthMultiplier.Value;
                    strengthBonus = settings.StrongmanStrengthBonus.Value;
                    break;
                case 5:
                    grabRangeMultiplier = settings.RangedLooterGrabRangeMultiplier.Value;
                    strengthMultiplier = settings.RangedLooterStrengthMultiplier.Value;
                    break;
                case 6:
                    strengthMultiplier = settings.AthleticStrengthMultiplier.Value;
                    staminaBonus = settings.AthleticStaminaBonus.Value;
                    jumpBonus = settings.AthleticJumpForceBonus.Value;
                    break;
                case 8:
                    healthMultiplier = settings.ReaperHealthMultiplier.Value;
                    break;
                case 9:
                    staminaMultiplier = settings.ScoutStaminaMultiplier.Value;
                    sprintRechargeMultiplier = settings.ScoutSprintRechargeMultiplier.Value;
                    break;
                case 12:
                    healthMultiplier = settings.AcrobatHealthMultiplier.Value;
                    strengthMultiplier = settings.AcrobatStrengthMultiplier.Value;
                    speedMultiplier = settings.AcrobatSpeedMultiplier.Value;
                    jumpBonus = settings.AcrobatJumpForceBonus.Value;
                    break;
            }
            if (roleId != -1)
            {
                ApplyStats(false);
                NexusRolesPlugin.Logger.LogInfo($"Assigned role {settings.GetRoleDisplayName(roleId)} ({roleId}).");
            }
            if (NexusRolesPlugin.GUIinstance != null)
            {
                NexusRolesPlugin.GUIinstance.ShowRole(roleId);
            }
        }

        /// <summary>
        /// The Mage's running boosts end first, because they were made on top of the role's stats.
        /// </summary>
        private static void ClearRole()
        {
            if (NexusRolesPlugin.GUIinstance != null)
            {
                NexusRolesPlugin.GUIinstance.ResetMage();
            }
            if (isEngineer)
            {
                PlayerAvatar.instance.GetComponent<EngineerManager>().ReturnSacrificedEnergy();
            }
            if (roleId != -1)
            {
                ApplyStats(true);
            }
            roleId = -1;
            gamblerPositiveEffect = -1;
            gamblerNegativeEffect = -1;
            speedMultiplier = staminaMultiplier = healthMultiplier = strengthMultiplier = 1f;
            jumpMultiplier = grabRangeMultiplier = sprintRechargeMultiplier = 1f;
            staminaBonus = strengthBonus = jumpBonus = 0f;
        }

        private static void SetGamblerEffect(int stat, bool positive)
        {
            NexusRolesConfig settings = NexusRolesPlugin.Settings;
            switch (stat)
            {
                case 0:
                    speedMultiplier = positive ? settings.GamblerPositiveSpeedMultiplier.Value : settings.GamblerNegativeSpeedMultiplier.Value;
                    break;
                case 1:
                    staminaMultiplier = positive ? settings.GamblerPositiveStaminaMultiplier.Value : settings.GamblerNegativeStaminaMultiplier.Value;
                    break;
                case 2:
                    healthMultiplier = positive ? settings.GamblerPositiveHealthMultiplier.Value : settings.GamblerNegativeHealthMultiplier.Value;
                    break;
                case 3:
                    strengthMultiplier = positive ? settings.GamblerPositiveStrengthMultiplier.Value : settings.GamblerNegativeStrengthMultiplier.Value;
                    break;
                default:
                    jumpMultiplier = positive ? settings.GamblerPositiveJumpMultiplier.Value : settings.GamblerNegativeJumpMultiplier.Value;
                    break;
            }
        }

        /// <summary>
        /// Movement, stamina, jump and grab range are the local player's own. Strength and health go
        /// to every client through the managers, and only when the role changes them.
        /// </summary>
        private static void ApplyStats(bool undo)
        {
            PlayerController controller = PlayerController.instance;
            controller.MoveSpeed = Scale(controller.MoveSpeed, speedMultiplier, 0f, undo);
            controller.SprintSpeed = Scale(controller.SprintSpeed, speedMultiplier, 0f, undo);
            controller.CrouchSpeed = Scale(controller.CrouchSpeed, speedMultiplier, 0f, undo);
            controller.EnergyStart = Scale(controller.EnergyStart, staminaMultiplier, staminaBonus, undo);
            // Undoing a flat bonus from stamina already spent stops at zero.
            controller.EnergyCurrent = Mathf.Max(0f, Scale(controller.EnergyCurrent, staminaMultiplier, staminaBonus, undo));
            controller.JumpForce = Scale(controller.JumpForce, jumpMultiplier, jumpBonus, undo);
            controller.sprintRechargeAmount = Scale(controller.sprintRechargeAmount, sprintRechargeMultiplier, 0f, undo);
            PhysGrabber.instance.grabRange = Scale(PhysGrabber.instance.grabRange, grabRangeMultiplier, 0f, undo);

            PlayerAvatar player = PlayerAvatar.instance;
            if (strengthMultiplier != 1f || strengthBonus != 0f)
            {
                StrengthManager.instance.SetStrength(player.steamID, Scale(PhysGrabber.instance.grabStrength, strengthMultiplier, strengthBonus, undo));
            }
            if (healthMultiplier != 1f)
            {
                PlayerHealth health = player.playerHealth;
                // A living player keeps at least 1 health, however the scaled value rounds.
                HealthManager.instance.SetHealth(player.steamID,
                    Mathf.RoundToInt(Scale(health.maxHealth, healthMultiplier, 0f, undo)),
                    Mathf.Max(Mathf.Min(1, health.health), Mathf.RoundToInt(Scale(health.health, healthMultiplier, 0f, undo))));
            }
        }

        private static float Scale(float value, float multiplier, float bonus, bool undo)
        {
            return undo ? (value - bonus) / multiplier : value * multiplier + bonus;
        }
    }
}
