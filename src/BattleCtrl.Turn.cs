/*
 * Runs a battle as a state machine driven from Update. INIT builds the enemies (a boss or a normal
 * group), shows the encounter message and starts StartWait. TURNINIT queues the living party
 * members and then the enemies. TURN hands the next living character to Turn. Turn either logs a
 * stun or picks a skill, a target and damage, then removes status effects and starts
 * WaitEndTurnAndBattleEnd.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public partial class BattleCtrl
{
    /// <summary>
    /// Binds each party member to the persona slot at its Position, initializes that slot and shows
    /// it.
    /// </summary>
    void ConnectPlayerAndGO()
    {
        foreach (var p in GameManager.instance.playerManager.Party())
        {
            p.go = playerGOs[p.Position];
            p.go.GetComponent<CharacterPersona>().Initialize(p);
            p.go.SetActive(true);
        }
    }

    /// <summary>
    /// Each state is set to WAIT before it acts, so it runs once per trigger and not every frame.
    /// </summary>
    void Update()
    {
        switch (currentState)
        {
            case BattleStates.INIT:
                currentState = BattleStates.WAIT;
                enemies = isBoss ? CreateBoss() : CreateEnemies();
                ExploreManager.instance.EncountMessage(enemies);
                StartCoroutine(StartWait());
                break;
            case BattleStates.TURNINIT:
                // The party acts first, then the enemies.
                turnOrder = new Queue<Character>(playerManager.Party().Cast<Character>().Concat(enemies).Where(c => c.IsAlive()));
                currentState = BattleStates.TURN;
                break;
            case BattleStates.TURN:
                currentState = BattleStates.WAIT;
                Turn();
                break;
        }
    }

    void Turn()
    {
        Character c = null;
        // Skips characters that died after the queue was built. When the queue runs out, the state
        // becomes TURNINIT and this call ends without anyone acting.
        while (c == null || !c.IsAlive())
        {
            // A new round once everyone has acted.
            if (turnOrder.Count <= 0)
            {
                currentState = BattleStates.TURNINIT;
                return;
            }
            c = turnOrder.Dequeue();
        }

        // Only an effect whose exact type is Stun blocks the action.
        if (c.statusEffects.Exists(effect => effect.GetType() == typeof(Stun)))
        {
            PrintLog(string.Format("{0}はスタンで動けない", c.NameWithColor));
        }
        else
        {
            var skill = JudgeUseSkill(c, enableAutoSkill);
            CalcDamage(c, DecideTarget(c, LivedOpponents(c), skill), skill);
        }
        // Status effects are processed even on a stunned turn.
        RemoveStatusEffect(c);
        StartCoroutine(WaitEndTurnAndBattleEnd(c));
    }
}
