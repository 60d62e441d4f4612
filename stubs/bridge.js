/*
 * Stand-in for the bridge script of the program that the launcher serves, which isn't here. It
 * writes one line to its error with its arguments and the variables that the launcher sets or
 * removes, copies its input to its output, and ends when its input ends.
 */
const names = ['ELECTRON_RUN_AS_NODE', 'EVNOLIA_SYNC_HOME', 'EVNOLIA_SYNC_DISCOVERY_FILE', 'EVNOLIA_SYNC_APP_MANAGED', 'NODE_OPTIONS'];
const env = {};
for (const name of names) env[name] = process.env[name] === undefined ? null : process.env[name];
process.stderr.write('bridge ' + JSON.stringify({ args: process.argv.slice(2), env }) + '\n');
process.stdin.pipe(process.stdout);
