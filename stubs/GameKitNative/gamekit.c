// Stand-in for the iOS GameKit runtime and the glue that TELREVIKiOSNativeGameKit calls through
// DllImport("__Internal"): a plain C library holding objects by uuid. UP_* are the library's calls;
// stub_* let a host program fill in objects the way GameKit would hand them in.
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef struct obj {
  char uuid[37], cls[32];
  char *id, *message;
  struct obj *data, *who, *list[2][16];  // who: sender or recipient; list: recipients, replies
  int n[2], status;
  double dates[3];  // send, timeout, completion, in seconds since 1970
} obj;

enum { ACTIVE = 1, CANCELED = 4 };
static obj objs[1024], none;
static int count;
static void (*complete)(const char *id, const char *args);

static obj *find(const char *uuid) {
  for (int i = 0; uuid && i < count; i++) if (!strcmp(objs[i].uuid, uuid)) return &objs[i];
  return &none;
}
static obj *make(const char *cls) {
  obj *o = &objs[count++];
  snprintf(o->uuid, sizeof o->uuid, "00000000-0000-4000-8000-%012d", count);
  snprintf(o->cls, sizeof o->cls, "%s", cls);
  return o;
}
// Strings returned to .NET must come from malloc: the marshaller frees them.
static char *dup(const char *s) { return s ? strdup(s) : NULL; }
static char *ref(obj *o) { return o ? strdup(o->uuid) : NULL; }
static char *list(obj *o, int k) {
  char *s = malloc(3 + 100 * o->n[k]), *p = s + sprintf(s, "[");
  for (int i = 0; i < o->n[k]; i++) p += sprintf(p, "%s{\"class\":\"%s\",\"uuid\":\"%s\"}", i ? "," : "", o->list[k][i]->cls, o->list[k][i]->uuid);
  strcpy(p, "]");
  return s;
}
// An exchange that is no longer active answers with an NSError.
static obj *inactive(obj *o) {
  if (o->status == ACTIVE) return NULL;
  obj *e = make("NSError");
  e->message = strdup("The exchange is no longer active.");
  return e;
}
static void finish(const char *handler, obj *error) {
  char args[80];
  if (error) snprintf(args, sizeof args, "{\"error\":\"%s\"}", error->uuid);
  else strcpy(args, "{\"error\":null}");
  if (*handler && complete) complete(handler, args);
}

void UP_GameKit_init(void (*f)(const char *, const char *)) { complete = f; }
int UP_NSObject_instancesRespondToSelector(const char *cls, const char *sel) {
  char k[40];
  snprintf(k, sizeof k, " %s ", cls);
  return strstr(" NSData NSError GKTurnBasedParticipant GKTurnBasedExchange GKTurnBasedExchangeReply ", k) != NULL;
}
char *UP_NSObject_alloc_init(const char *cls) { return UP_NSObject_instancesRespondToSelector(cls, "init") ? ref(make(cls)) : NULL; }
char *UP_NSError_get_localizedDescription(const char *u) { return dup(find(u)->message); }
double UP_GKTurnBasedExchange_get_completionDate(const char *u) { return find(u)->dates[2]; }
char *UP_GKTurnBasedExchange_get_data(const char *u) { return ref(find(u)->data); }
char *UP_GKTurnBasedExchange_get_exchangeID(const char *u) { return dup(find(u)->id); }
char *UP_GKTurnBasedExchange_get_message(const char *u) { return dup(find(u)->message); }
char *UP_GKTurnBasedExchange_get_recipients(const char *u) { return list(find(u), 0); }
char *UP_GKTurnBasedExchange_get_replies(const char *u) { return list(find(u), 1); }
double UP_GKTurnBasedExchange_get_sendDate(const char *u) { return find(u)->dates[0]; }
char *UP_GKTurnBasedExchange_get_sender(const char *u) { return ref(find(u)->who); }
int UP_GKTurnBasedExchange_get_status(const char *u) { return find(u)->status; }
double UP_GKTurnBasedExchange_get_timeoutDate(const char *u) { return find(u)->dates[1]; }
char *UP_GKTurnBasedExchangeReply_get_data(const char *u) { return ref(find(u)->data); }
char *UP_GKTurnBasedExchangeReply_get_message(const char *u) { return dup(find(u)->message); }
char *UP_GKTurnBasedExchangeReply_get_recipient(const char *u) { return ref(find(u)->who); }
void UP_GKTurnBasedExchange_cancelWithLocalizableMessageKey_arguments_completionHandler_(const char *u, const char *key, const char *arguments, const char *handler) {
  obj *o = find(u), *error = inactive(o);
  if (!error) { o->status = CANCELED; o->dates[2] = time(NULL); }
  finish(handler, error);
}
// The reply comes from the first recipient, with the message key as its text.
void UP_GKTurnBasedExchange_replyWithLocalizableMessageKey_arguments_data_completionHandler_(const char *u, const char *key, const char *arguments, const char *data, const char *handler) {
  obj *o = find(u), *error = inactive(o);
  if (!error) {
    obj *r = make("GKTurnBasedExchangeReply");
    r->message = dup(key);
    r->data = *data ? find(data) : NULL;
    r->who = o->n[0] ? o->list[0][0] : NULL;
    o->list[1][o->n[1]++] = r;
  }
  finish(handler, error);
}

void stub_set(const char *u, const char *message, const char *data, const char *who) {
  obj *o = find(u);
  o->message = dup(message);
  o->data = data ? find(data) : NULL;
  o->who = who ? find(who) : NULL;
}
void stub_set_exchange(const char *u, const char *id, int status, double send, double timeout, double completion) {
  obj *o = find(u);
  o->id = dup(id);
  o->status = status;
  o->dates[0] = send; o->dates[1] = timeout; o->dates[2] = completion;
}
void stub_add(const char *u, int list, const char *item) { obj *o = find(u); o->list[list][o->n[list]++] = find(item); }
