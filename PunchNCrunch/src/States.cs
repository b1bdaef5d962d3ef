/*
 * Declares the game's event callback signatures and IGameState, the set of handlers an implementer
 * supplies for init, per-frame rendering with elapsed time, key, character and mouse input, and
 * close.
 */
using Purple.Math;
using Purple.Scripting;

namespace PunchNCrunch
{
    public delegate void BoxStateHandler(BoxState state);
    public delegate void RecoverHandler(Boxer boxer);
    public delegate void DamageHandler(Boxer boxer, float damage);
    public delegate void AttackHandler(AttackState state);
    public delegate void AttackFinished(Boxer enemy, Attack state);
    public delegate void GestureHandler(Purple.AI.Gesture gesture);
    public interface IGameState
    {
        void OnInit();
        void OnRender(float deltaTime);
        void OnKey(Purple.Input.Key key, bool pressed);
        void OnChar(char keyChar);
        void OnMouse(Vector3 position, Purple.Input.MouseButton button, bool pressed);
        void OnClose();
    }
}
