using System;

namespace SeadragonDeepZoom
{
// A spring object that calculates its state according to classic
// (pre-Hooke's Law) theory:
//
//   x(t+dt) = x(t) + v(t) * dt
//
//   v(t+dt) = v(t) + a(t) * dt
//
//   a(t) = -k * (x(t) - m) - c * v(t)
//
// Where:
//
//   x is current, v is velocity, a is acceleration, k is the
//   spring constant and c is the damping constant.
internal class ClassicSpring
{
	private bool _allowOvershoot;
	protected double _current;
	private double _damperConstant;
	private double _springConstant;
	protected double _target;
	private double _time;
	private double _velocity;

	public ClassicSpring(double springConstant, double damperConstant)
	{
		InitSpring(springConstant, damperConstant, false);
	}

	public ClassicSpring(double springConstant, double damperConstant, bool allowOvershoot)
	{
		InitSpring(springConstant, damperConstant, allowOvershoot);
	}

	private void InitSpring(double springConstant, double damperConstant, bool allowOvershoot)
	{
		if (springConstant <= 0.0)
			throw new ArgumentException("springConstant must be greater than zero");
		if (damperConstant < 0.0)
			throw new ArgumentException("damperConstant must be greater than or equal to zero");

		_springConstant = springConstant;
		_damperConstant = damperConstant;

		_current = 0.0;
		_target = 0.0;
		_velocity = 0.0;
		_time = NowInMilliseconds();
		_allowOvershoot = allowOvershoot;
	}

	private double NowInMilliseconds()
	{
		// Ticks are 100 ns, so 25,000 ticks give 2.5 ms.
		return (DateTime.UtcNow.Ticks / 10000.0);
	}

	public virtual void SetCurrentAndTarget(double v)
	{
		_target = v;
		SetCurrentToTarget();
	}

	public void SetCurrentToTarget()
	{
		_current = _target;
		_velocity = 0.0;
	}

	// Advances the spring one step.
	// The method returns the distance, q(t) - q(t-1), that the spring
	// has travelled in the step.
	public virtual double Step()
	{
		double delta = 0.0;

		// _time is set at construction, so the first call measures from then.
		if (_time > 0.0) // Ignore the first step.
		{
			// Calculate the elapsed step time in milliseconds.
			double t = NowInMilliseconds() - _time;
			// A clock that has not advanced or has moved back leaves the state unchanged.
			if (t > 0.0)
			{
				// dt = v
				// dv = a = -k * (x - m) - c * v
				_velocity += (-_springConstant * (_current - _target)) -
							 (_damperConstant * this._velocity);

				delta = _velocity * t;

				// Check to see if overshoot is allowed and adjust.
				if (!_allowOvershoot)
				{
					double travelDistance = _target - _current;
					// With k = 0.1, c = 0, current 0 and target 10, velocity becomes 1. After 16
					// ms delta is 16, so it is cut to the remaining 10 and velocity is zeroed,
					// leaving the spring resting exactly on target.
					if (delta > 0.0 && travelDistance > 0.0 && travelDistance < delta)
					{
						delta = travelDistance;
						_velocity = 0.0;
					}
					else if (delta < 0.0 && travelDistance < 0.0 && travelDistance > delta)
					{
						delta = travelDistance;
						_velocity = 0.0;
					}
				}

				_current += delta;
			}
		}

		_time = NowInMilliseconds();

		return delta;
	}

	public virtual double Current
	{
		get { return _current; }
		set { _current = value; }
	}

	public virtual double Target
	{
		get { return _target; }
		set { _target = value; }
	}
};


// An exponential classic spring algorithm. A regular classic spring works
// very well for position and size, but not very well for things like
// height and width, since they don't scale well at extreme ends and
// sometimes cause weird problems like near-zero height or width springing
// past an exact zero value. The exponential classic spring algorithm
// solves this problem by operating in the exponent space instead, i.e.
// it raises e (2.718...) to the current and the spring target.
internal class ExpClassicSpring : ClassicSpring
{
	public override double Current
	{
		get { return Math.Exp(_current); }
		// Values must be positive, since Log gives negative infinity for zero and NaN below it.
		set { _current = Math.Log(value); }
	}

	public override double Target
	{
		get { return Math.Exp(_target); }
		set { _target = Math.Log(value); }
	}

	public ExpClassicSpring(double springConstant, double damperConstant)
		: base(springConstant, damperConstant)
	{
	}

	public ExpClassicSpring(double springConstant, double damperConstant,
						 bool allowOvershoot)
		: base(springConstant, damperConstant, allowOvershoot)
	{
	}

	public override void SetCurrentAndTarget(double v)
	{
		base.SetCurrentAndTarget(Math.Log(v));
	}

	public override double Step()
	{
		// The returned distance is in log space, not in the exponentiated units.
		double result = base.Step();

		if (result != 0)
		{
			return result;
		}
		else
		{
			return 0.0;
		}
	}
};
}
