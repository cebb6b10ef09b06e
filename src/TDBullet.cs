using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A projectile from its owner's pool: setTarget launches it from the owner, Update flies it at the
/// owner's bullet speed and hits when it arrives.
/// </summary>
public class TDBullet : TDAnim {
    private TDCharacter _owner;
    private TDCharacter _target;
    private static List<TDCharacter> _hitList = new List<TDCharacter>();

    public TDBullet(string prefix, TDCharacter owner) : base(prefix) {
        _owner = owner;
        loop = true;
    }

    public void setTarget(TDCharacter target) {
        _target = target;
        x = _owner.x;
        y = _owner.y;
        if (container == null)
            _owner.map.floorLayer.fxTopCont.AddChild(this);
    }

    public void Update() {
        if (!_target.isAlive()) {
            RemoveFromContainer();
            return;
        }
        float speed = _owner.bulletSpeed > 0 ? _owner.bulletSpeed : 4;
        float dX = _target.x - x;
        float dY = _target.y - y;
        float dist = Mathf.Sqrt(dX * dX + dY * dY);
        rotation += _owner.bulletRotation;
        if (dist <= speed) {
            Hit();
        } else {
            x += dX / dist * speed;
            y += dY / dist * speed;
        }
    }

    private void Hit() {
        RemoveFromContainer();
        if (_owner.bulletRadius <= 0) {
            _target.AttackedBy(_owner, 1);
            return;
        }
        // Splash: the damage is shared by every opponent within the radius of the target.
        List<TDCharacter> opponents = _owner.type == TDCharacterType.Hero ? _owner.map.enemies : _owner.map.heroes;
        float radius = _owner.bulletRadius;
        _hitList.Clear();
        for (int i = 0; i < opponents.Count; i++) {
            TDCharacter c = opponents[i];
            if (c.isAlive() && (c.x - _target.x) * (c.x - _target.x) + (c.y - _target.y) * (c.y - _target.y) <= radius * radius)
                _hitList.Add(c);
        }
        for (int i = 0; i < _hitList.Count; i++) {
            _hitList[i].AttackedBy(_owner, _hitList.Count);
        }
    }
}
