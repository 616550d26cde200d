using System.Collections.Generic;

namespace TellaDor.Services {
    public interface ICoroutineService {
        void StartCoroutine(object owner, IEnumerator<float> routine);
        void StopAllCoroutines(object owner);
    }

    public static class CoroutineUtils {
        /// <summary>
        /// What a routine yields to wait: the seconds it waits for.
        /// </summary>
        public static float WaitForSeconds(float seconds) {
            return seconds;
        }
    }

    /// <summary>
    /// Runs each routine at once up to its first yield, then resumes it once the HUD's clock has
    /// passed the seconds it yielded.
    /// </summary>
    public class CoroutineService : ICoroutineService {
        class Routine {
            public object Owner;
            public IEnumerator<float> Steps;
            public float ResumeTime;
        }

        readonly List<Routine> _routines = new List<Routine>();
        float _time;

        public void StartCoroutine(object owner, IEnumerator<float> routine) {
            if (routine.MoveNext())
                _routines.Add(new Routine { Owner = owner, Steps = routine, ResumeTime = _time + routine.Current });
        }

        public void StopAllCoroutines(object owner) {
            _routines.RemoveAll(r => r.Owner == owner);
        }

        /// <summary>
        /// Advances the clock by a frame's time and resumes the routines whose wait is over.
        /// </summary>
        public void Update(float deltaTime) {
            _time += deltaTime;
            // A resumed routine may start or stop others, so the pass runs over a copy.
            foreach (Routine routine in _routines.ToArray()) {
                if (!_routines.Contains(routine) || routine.ResumeTime > _time)
                    continue;

                if (routine.Steps.MoveNext())
                    routine.ResumeTime = _time + routine.Steps.Current;
                else
                    _routines.Remove(routine);
            }
        }
    }
}
