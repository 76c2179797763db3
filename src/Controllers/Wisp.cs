/*
 * Moves a light object in one of four states: resting, trailing a character, easing to a point, or
 * pinned to a point. Update does nothing until MyGameObject is set, then dispatches on
 * currentState. The public SetState methods switch states and set the shared fields. Following
 * blends an offset above the character, a wandering noise term and a velocity with acceleration, a
 * cap and friction. Moving to a point eases over MovingToPointDuration and then snaps, after which
 * the object stays pinned to movingDest.
 */
namespace NorseDemigods.Controllers
{
	using UnityEngine;

	public class Wisp : MonoBehaviour
	{
		public GameObject MyGameObject;

		public Vector3 OffsetExterior = new Vector3(-0.1f, 4.0f, -0.1f);
		public Vector3 OffsetInterior = new Vector3(-0.5f, 2.4f, 0.0f);
		/// <summary>
		/// Layers tested by the upward cover ray in IsUnderRoof.
		/// </summary>
		public int CoverRayMask = (1 << 0) | (1 << 10) | (1 << 11) | (1 << 15) | (1 << 20);

		public float FollowingMaxDistance = 6.0f;
		public float FollowingAcceleration = 7.0f;
		public float FollowingMaxSpeed = 80.0f;
		public float FollowingFriction = 0.03f;
		public float FollowingCatchUpSpeedFactor = 8.0f;
		public float FollowingNoiseDistanceExterior = 3.0f;
		public float FollowingNoiseDistanceInterior = 0.4f;
		public float FollowingNoiseDistanceYScale = 0.2f;
		public float FollowingNoiseSpeed = 0.25f;
		public float FollowingTargetVelocityFactor = 3.0f;
		public float MovingToPointDuration = 1.0f;

		private WispState currentState = WispState.STATIC;
		private Character followingTarget;

		private Vector3 currVelocity;

		private Vector3 movingOrigin;
		private Vector3 movingDest;
		private float movingTimer;

		public WispState CurrentState
		{
			get { return currentState; }
		}

		public Character FollowingTarget
		{
			get { return followingTarget; }
		}


		public Vector3 MovingDest
		{
			get { return movingDest; }
		}

		public enum WispState
		{
			STATIC,
			FOLLOWING_TARGET,
			MOVING_TO_POINT,
			SNAPPED
		}

		void Update()
		{
			float dt = Time.deltaTime;

			if (this.MyGameObject == null)
				return;

			switch (this.currentState)
			{
				case WispState.FOLLOWING_TARGET:
					this.UpdateFollowingTarget(dt);
					break;

				case WispState.MOVING_TO_POINT:
					this.UpdateMovingToPoint(dt);
					break;

                case WispState.SNAPPED:
					this.UpdateSnapped(dt);
					break;
			}
		}

		void UpdateFollowingTarget(float dt)
		{
			if (this.followingTarget == null)
			{
				// A lost target drops the wisp to STATIC, which zeroes its velocity.
				this.SetStateStatic();
				return;
			}

			Vector3 followingPosition = this.GetFollowingPosition();
			this.FollowTarget(followingPosition, dt, true);
		}

		void UpdateMovingToPoint(float dt)
		{
			if (!this.MoveToDest(dt))
				this.SetStateSnapped(this.movingDest);
		}

		void UpdateSnapped(float dt)
		{
			this.MyGameObject.transform.position = this.movingDest;
        }

		Vector3 GetFollowingPosition()
		{
			bool isUnderRoof = this.IsUnderRoof();
			Vector3 offset = isUnderRoof ? this.OffsetInterior : this.OffsetExterior;
			// TransformVector applies the character's rotation and scale, so the offset stays
			// relative to the way the character faces.
			Vector3 wispPosition = this.followingTarget.transform.position + this.followingTarget.transform.TransformVector(offset);

			float dist = isUnderRoof ? this.FollowingNoiseDistanceInterior : this.FollowingNoiseDistanceExterior;
			float time = Time.time * this.FollowingNoiseSpeed;
			// With the default speed 0.25, the x term is sin(Time.time), y is sin(0.5 t) times 0.2
			// and z is cos(1.25 t). Outdoors at distance 3 this wanders within ±3 on x and z and
			// ±0.6 on y.
			Vector3 followingNoise =
				new Vector3(
					Mathf.Sin(time * 4.0f),
					Mathf.Sin(time * 2.0f) * this.FollowingNoiseDistanceYScale,
					Mathf.Cos(time * 5.0f)
				) * dist;

			return wispPosition + followingNoise;
		}

		void FollowTarget(Vector3 targetPosition, float dt, bool inheritCharacterVelocity)
		{
			Vector3 pos = this.MyGameObject.transform.position;
			// Beyond 6 units the factor 8 multiplies both acceleration and cap. At 10 units away
			// the wisp gains 56 per second squared up to a cap of 640, against 7 and 80 when
			// close.
			float catchUpFactor =
				Vector3.Distance(targetPosition, pos) > this.FollowingMaxDistance
					? this.FollowingCatchUpSpeedFactor
					: 1.0f;

			Vector3 targetDir = (targetPosition - pos).normalized;
			this.currVelocity += targetDir * this.FollowingAcceleration * catchUpFactor * dt;

			if (this.currVelocity.magnitude > this.FollowingMaxSpeed * catchUpFactor)
				this.currVelocity = this.currVelocity.normalized * this.FollowingMaxSpeed * catchUpFactor;

			if (inheritCharacterVelocity && !this.IsUnderRoof())
			{
				Vector3 targetVel = this.followingTarget.GetVelocity();
				this.currVelocity += targetVel * this.FollowingTargetVelocityFactor * dt;
			}

			// Friction removes 3% of the velocity on every call, independent of dt.
			this.currVelocity -= this.currVelocity * this.FollowingFriction;

			Vector3 newPos = pos + this.currVelocity * dt;
			this.MyGameObject.transform.position = newPos;
		}

		bool MoveToDest(float dt)
		{
			this.movingTimer += dt;
			if (this.movingTimer < this.MovingToPointDuration)
			{
                this.MyGameObject.transform.position =
					Helper.GetEaseOutPosition(this.movingOrigin, this.movingDest, this.movingTimer, this.MovingToPointDuration, 6.0f);
				return true;
			}

			this.MyGameObject.transform.position = this.movingDest;
			return false;
		}

		public void SetStateStatic()
		{
			this.currentState = WispState.STATIC;
			this.currVelocity = Vector3.zero;
		}

		public void SetStateFollowingTarget(Character target)
		{
			this.currentState = WispState.FOLLOWING_TARGET;
			this.followingTarget = target;
		}

		public void SetStateMovingToPoint(Vector3 destination, float duration = 0)
		{
			this.currentState = WispState.MOVING_TO_POINT;
			this.movingDest = destination;
			this.movingTimer = 0;
			this.movingOrigin = this.MyGameObject.transform.position;

			// A positive duration overwrites MovingToPointDuration for all later moves as well.
			if (duration > 0)
				this.MovingToPointDuration = duration;
		}

		public void SetStateSnapped(Vector3 destination)
		{
			this.currentState = WispState.SNAPPED;
			this.movingDest = destination;
		}

		public void UpdateDestination(Vector3 newDestination)
		{
            // Retargets a move in progress mid-ease, or moves a snapped wisp on its next Update,
            // without changing state.
            this.movingDest = newDestination;
		}

		public bool IsUnderRoof()
		{
			// Casts 4 units straight up from the followed character's centre, so it needs a
			// non-null FollowingTarget.
			return Physics.Raycast(this.FollowingTarget.GetCenterPoint(), Vector3.up, out _, 4.0f, this.CoverRayMask);
		}
	}
}
