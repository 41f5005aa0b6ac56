global using Robotics.ConsumerProgramming;
global using Robotics.ConsumerProgramming.Interfaces;
