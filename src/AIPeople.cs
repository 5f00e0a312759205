/*
 * Moves a character along a random path through a tree of Transforms, down to a leaf and back to
 * the root, and freezes or restarts it when its parent street part jumps. Each time it gets within
 * DISTANCE_DETECT_TARGET_FINISHED of its target, AIPeople asks TreeEnumerator for the next
 * waypoint. A trigger collision switches the enumerator into reverse, so the walk turns back
 * toward the root. OnStart builds the enumerator and takes the first target, and Update relies on
 * both.
 */
using UnityEngine;

using System;
using System.Collections;

using Norveren;
using Norveren.Event;


public class AIPeople : SceneComponent
{
    public const float DISTANCE_DETECT_TARGET_FINISHED = 0.01f;
    
    public GameObject man;
    public Transform _targetTree;

    private float _speed = 2f;
    private Vector3 _target;
    private Vector3 _direction;
    private Vector3 _distance;
    private TreeEnumerator _treeEnumerator;
    private MainController _mainController;
    private Animator _animator;
    private Vector3 _startLocalPosition;
    private GameObject _ownerStreet;

	public override void OnStart() {
        // The street-jump listeners are only registered under MainController, so in any other
        // scene the character is never paused or reset.
        if (SceneController.GetInstance() is MainController) {
			_mainController = SceneController.GetInstance() as MainController;
			_mainController.mailMan.AddListener(MailMan.EVENT_ON_BEFORE_STREET_PART_JUMP, _OnBeforeStreetPart);
			_mainController.mailMan.AddListener(MailMan.EVENT_ON_AFTER_STREET_PART_JUMP, _OnAfterStreetPart);
		}

        _treeEnumerator = new TreeEnumerator(_targetTree);
        _animator = GetComponent<Animator>();

        _CalculateNewTarget();

        _startLocalPosition = transform.localPosition;
        // _IsOwnerStreet compares by name, so every street whose GameObject has this name counts
        // as the owner.
        _ownerStreet = transform.parent.gameObject;
	}
	
    private void _OnAfterStreetPart(GameEvent evt) {
        GameObject street = (GameObject) evt.Target;

        if (!_IsOwnerStreet(street)) {
            return;
        }

		transform.localPosition = _startLocalPosition;

		// Reset followed by MoveNext restarts from the root. With reverse off, the first target is
		// a random child of the root. With reverse still on, the target is the root itself and
		// reverse is cleared.
		_treeEnumerator.Reset();
		_treeEnumerator.MoveNext();
		_target = (Vector3)_treeEnumerator.Current;
		_direction = Vector3.Normalize(_target - transform.position);

		_SwitchAnimation(true);
    }

	private void _OnBeforeStreetPart(GameEvent evt) {
        GameObject street = (GameObject)evt.Target;

        if (!_IsOwnerStreet(street)) {
            return;
        }

		_SwitchAnimation(false);
	}

    private bool _IsOwnerStreet(GameObject street) {
        return _ownerStreet.name == street.name;
    }

	private void _SwitchAnimation(bool state) {
		_animator.enabled = state;
		// Disabling the component also stops Update, so the character halts in place until
		// _OnAfterStreetPart enables it again.
		enabled = state;
	}

	private void OnTriggerEnter(Collider collider) {
        _treeEnumerator.SetReverseMode();
        _CalculateNewTarget();
    }
	
	void Update ()
    {
        _MoveToTarget();
        _RecalculateDistanceToTarget();

        if (_IsTargetFinished())
        {
            _CalculateNewTarget();
        }
	}

    private void _MoveToTarget()
    {
        transform.position = Vector3.MoveTowards(transform.position, _target, _speed * Time.deltaTime);
        transform.forward = Vector3.RotateTowards(transform.forward, _direction, _speed * Time.deltaTime, 0.0F);
    }

    private void _RecalculateDistanceToTarget()
    {
        _distance = transform.position - _target;
    }

    private bool _IsTargetFinished()
    {
        return (_distance.magnitude < DISTANCE_DETECT_TARGET_FINISHED);
    }

    private void _CalculateNewTarget()
    {
        _treeEnumerator.MoveNext();
        _target = (Vector3)_treeEnumerator.Current;
        _direction = Vector3.Normalize(_target - transform.position);
    }
}

/// <summary>
/// Each MoveNext steps to a random child until it reaches a leaf, then steps to the parent on each
/// call until it is back at the root, where reverse mode ends and the descent starts again. Example
/// with root R, child A and leaf B: A, B, A, R, R, then a random child of R. MoveNext always
/// returns true, so the sequence never ends.
/// </summary>
public class TreeEnumerator : IEnumerator
{
    private Transform _transform;
    private object _current;
    private Transform _currentTransformTree;
    private bool _isReverse;

    public TreeEnumerator(Transform transform)
    {
        _transform = transform;
        _currentTransformTree = _transform;
    }

    public bool MoveNext()
    {
        if (Current == null)
        {
            Current = _currentTransformTree.position;
        }

        if (_currentTransformTree.childCount == 0 || _isReverse == true)
        {
            _isReverse = true;

            if (_currentTransformTree != _transform && _isReverse == true)
            {
                _currentTransformTree = _currentTransformTree.parent;
                Current = _currentTransformTree.position;
                return true;
            }
            else
            {
                _isReverse = false;
                Current = _currentTransformTree.position;
                return true;
            }
        }
        else
        {
            // Random.Range with int arguments excludes the upper bound, so the index runs from 0
            // to childCount - 1.
            int randChild = UnityEngine.Random.Range(0, _currentTransformTree.childCount);

            _currentTransformTree = _currentTransformTree.GetChild(randChild);
            Current = _currentTransformTree.position;

            return true;
        }
    }

    /// <summary>
    /// Takes effect on the next MoveNext, which climbs to the parent. At the root it only clears
    /// the flag and returns the root again.
    /// </summary>
    public void SetReverseMode() {
        _isReverse = true;
    }

    public void Reset()
    {
        _currentTransformTree = _transform;
        Current = null;
    }

    public object Current
    {
        get { return _current; }
        private set { _current = value; }
    }
}
