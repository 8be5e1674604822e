using UnityEngine;
using System.Collections.Generic;

// Stand-in for the Kinematic Character Controller package's motor. Its transform's position is the character's
// feet; the ground and the obstacles are the top faces of the other objects' non-trigger box colliders.
namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        private const float MaxStableSlopeAngle = 60f;
        // How far from a face the feet may be and still stand on it.
        private const float GroundProbingDistance = 0.05f;

        public ICharacterController CharacterController;
        public Vector3 Velocity { get; private set; }
        public CharacterGroundingReport GroundingStatus;
        public CharacterGroundingReport LastGroundingStatus;
        private float mustUngroundTime;

        public Vector3 CharacterUp => transform.up;
        public Vector3 CharacterForward => transform.rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            transform.position = position;
            transform.rotation = rotation;
        }

        // Skips ground probing for the given time, so that a jump can leave the ground.
        public void ForceUnground(float time = 0.1f)
        {
            mustUngroundTime = time;
        }

        // The direction laid onto the surface, keeping its heading around CharacterUp.
        public Vector3 GetDirectionTangentToSurface(Vector3 direction, Vector3 surfaceNormal)
        {
            return Vector3.Cross(surfaceNormal, Vector3.Cross(direction, CharacterUp)).normalized;
        }

        // One simulation step.
        private void FixedUpdate()
        {
            float deltaTime = Time.deltaTime;
            CharacterController.BeforeCharacterUpdate(deltaTime);

            LastGroundingStatus = GroundingStatus;
            GroundingStatus = new CharacterGroundingReport();
            if (mustUngroundTime > 0f)
            {
                mustUngroundTime -= deltaTime;
            }
            else
            {
                ProbeGround();
            }
            CharacterController.PostGroundingUpdate(deltaTime);

            Quaternion rotation = transform.rotation;
            CharacterController.UpdateRotation(ref rotation, deltaTime);
            transform.rotation = rotation;

            Vector3 velocity = Velocity;
            CharacterController.UpdateVelocity(ref velocity, deltaTime);
            Velocity = velocity;
            Move(deltaTime);

            CharacterController.AfterCharacterUpdate(deltaTime);
        }

        // Finds the face nearest the feet; stable ground within the slope limit is snapped onto.
        private void ProbeGround()
        {
            Collider ground = null;
            float distance = 0f;
            foreach (Collider solid in Solids())
            {
                if (OnFace(solid, transform.position, out Vector3 normal, out float d) && Mathf.Abs(d) <= GroundProbingDistance && (ground == null || Mathf.Abs(d) < Mathf.Abs(distance)))
                {
                    ground = solid;
                    distance = d;
                    GroundingStatus.GroundNormal = normal;
                }
            }
            if (ground == null)
            {
                return;
            }
            GroundingStatus.FoundAnyGround = true;
            GroundingStatus.IsStableOnGround = Vector3.Angle(GroundingStatus.GroundNormal, CharacterUp) <= MaxStableSlopeAngle;
            Vector3 hitPoint = transform.position - GroundingStatus.GroundNormal * distance;
            if (GroundingStatus.IsStableOnGround)
            {
                transform.position = hitPoint;
            }
            HitStabilityReport report = new HitStabilityReport { IsStable = GroundingStatus.IsStableOnGround };
            CharacterController.OnGroundHit(ground, GroundingStatus.GroundNormal, hitPoint, ref report);
        }

        // Moves by the velocity; a move into a face stops on it and loses the velocity going into it.
        private void Move(float deltaTime)
        {
            Vector3 target = transform.position + Velocity * deltaTime;
            foreach (Collider solid in Solids())
            {
                OnFace(solid, transform.position, out Vector3 normal, out float from);
                if (from >= -GroundProbingDistance && OnFace(solid, target, out normal, out float to) && to < 0f)
                {
                    target -= normal * to;
                    Velocity -= normal * Mathf.Min(0f, Vector3.Dot(Velocity, normal));
                }
            }
            transform.position = target;
        }

        private IEnumerable<Collider> Solids()
        {
            foreach (Collider collider in Host.Colliders())
            {
                if (!collider.isTrigger && collider.gameObject != gameObject && CharacterController.IsColliderValidForCollisions(collider))
                {
                    yield return collider;
                }
            }
        }

        // The box's top face: its normal, the point's height above its plane, and whether the point lies over it.
        private static bool OnFace(Collider box, Vector3 point, out Vector3 normal, out float height)
        {
            Quaternion rotation = box.transform.rotation;
            normal = rotation * Vector3.up;
            Vector3 offset = point - (box.transform.position + rotation * (box.center + Vector3.up * (box.size.y * 0.5f)));
            height = Vector3.Dot(offset, normal);
            return Mathf.Abs(Vector3.Dot(offset, rotation * Vector3.right)) <= box.size.x * 0.5f
                && Mathf.Abs(Vector3.Dot(offset, rotation * Vector3.forward)) <= box.size.z * 0.5f;
        }
    }
}
